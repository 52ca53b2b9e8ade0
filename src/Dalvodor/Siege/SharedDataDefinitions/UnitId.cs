/*
 * Unit type ids, troops and structures alike, numbered in declaration order with None as 0, so
 * inserting a value shifts every later number.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum UnitId
    {
        None,
        SiegeGolem,
        OrcThrasher,
        Hydra,
        WindElemental,
        Swordsman,
        Dragonling,
        Boar,
        Ninja,
        Werewolf,
        Sorcerer,
        Archer,
        Huntress,
        Ballista,
        Bombard,
        Minotaur,
        Gorgon,
        ShieldKnight,
        AttackTower,
        ManaTower,
        KingdomTower,
        KingdomCastle,
        Martyr,
        FireElemental,
        Gyrocopter,
        Phantom,
        PhantomGrave,
        ManaTroll,
        SwordsmanTower,
        Banshee,
        Armadillo,
        CorruptedWarrior,
        CorruptedZombie,
        OrcBerserker,
        WallSegment,
        Bramble,
        Sniper,
        Healer,
        Trebuchet,
        TitanKiller,
        CorruptedPool,
        MonkeyKing,
        Tentacle,
        WitchDoctor,
        BoarTower,
        Sapper,
        Mortar,
        Valkyrie,
        Landmine,
        ManaCannon,
        AntiAirBuilding,
        /// <summary>
        /// MAX is 51, the count of entries above it including None.
        /// </summary>
        MAX
    }
}
