namespace Dalvodor.Siege.SharedDataDefinitions
{
    //If type is added need to update following files and platforms
    //GemId
    //GemConfig
    public enum GemId
    {
        /// <summary>
        /// Package1 has value 0, so names run one ahead of values.
        /// </summary>
        Package1,
        Package2,
        Package3,
        Package4,
        Package5,
        Package6
    }
}
