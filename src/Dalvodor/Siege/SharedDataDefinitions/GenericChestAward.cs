/*
 * Plain data naming a chest by id and tier, with a flag named UsePlayerTier. It has no behavior.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class GenericChestAward
    {
        public GenericChestAward()
        {

        }

        public int ChestId
        {
            get;
            set;
        }

        public int ChestTier
        {
            get;
            set;
        }

        public bool UsePlayerTier
        {
            get;
            set;
        }
    }
}
