/*
 * Holds nine string slots for a unit's parts, such as life, targeting, movement, attack and
 * spawning; each slot stays null until assigned.
 */
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions 
{
    public class UnitComponents
    {
        public UnitComponents() {	}

        public string Life { get; set; }
        public string Death { get; set; }
        public string Target { get; set; }
        public string Move { get; set; }
        public string Attack { get; set; }
        public string Damage { get; set; }
        public string Face { get; set; }
        public string Spawn { get; set; }
        public string Special { get; set; }
    }
}
