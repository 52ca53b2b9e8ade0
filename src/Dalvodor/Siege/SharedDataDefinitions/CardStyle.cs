/*
 * Card categories for hurting, healing, buffing, titans and building-related play.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum CardStyle
    {
        Hurt,
        Heal,
        Buff, 
        Titan,
        BuffBuilding,
        BuildingAttack,
        BuildingDefend,
        BuildingSafe
    }
}
