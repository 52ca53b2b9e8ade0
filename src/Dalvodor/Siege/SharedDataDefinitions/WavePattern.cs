namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum WavePattern
    {
        /// <summary>
        /// Value 0, so default(WavePattern) is AtCasteEdge; Single is 1.
        /// </summary>
        AtCasteEdge,        // should be at the beginning of the wave specification       
        Single,             // A single unit (any type) - default behavior
        Footman,            // Footman pattern
        Archer,             // Archer pattern
        Horseman,           // Horseman pattern
        Siege,              // trebuchet, bombard, sapper, etc
        Ninjutsu,           // line of ninjas that clone themselves or other types
        Bramble,            // long hedge of bramble spanning a large range
        /// <summary>
        /// Landmine is the last value, 8; append later patterns after it.
        /// </summary>
        Landmine,           // 5 units surrounding the unit. 
    }
}
