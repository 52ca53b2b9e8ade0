/*
 * Holds seven attribution strings, such as ad group, campaign, network and tracker token; each is
 * null until set, because the constructor assigns nothing.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class AttributionData
    {
        public AttributionData() { }

        public string AdGroup { get; set; }
        public string Campaign { get; set; }
        public string ClickLabel { get; set; }
        public string Creative { get; set; }
        public string Network { get; set; }
        public string TrackerName { get; set; }
        public string TrackerToken { get; set; }
    }
}
