using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A card's stats for one player at one level, read from CardRule.Stats[key][level].
	/// </summary>
	public class CardStat
	{
		public int playerIndex;
		public int cardLevel;
		public int manaCost;
		public int spellId;

		public virtual void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			this.playerIndex = playerIndex;
			this.cardLevel = cardLevel;
			manaCost = cardRule.ManaCost;
			spellId = (int)cardRule.CardId;
		}
	}

	/// <summary>
	/// A card that puts one unit on the field where it is played.
	/// </summary>
	public class SpawnUnitCardStat : CardStat
	{
		public int unitId;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			unitId = cardRule.SpawnsUnit;
		}
	}

	/// <summary>
	/// A card that sends spawnCount units out of the castle in its spawn pattern (a WavePattern).
	/// </summary>
	public class SpawnUnitAtCastleCardStat : CardStat
	{
		public int unitId;
		public int spawnCount;
		public int spawnPattern;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			unitId = cardRule.SpawnsUnit;
			spawnCount = cardRule.Stats["spawnCount"][cardLevel];
			spawnPattern = cardRule.Stats["spawnPattern"][cardLevel];
		}
	}

	public class RadiusSpellCardStat : CardStat
	{
		public OverlapCircle effectArea = new OverlapCircle();
	}

	public class SpawnMultiUnitsCardStat : CardStat
	{
		public int unitId;
		public long spawnInMilliseconds;
		public long noAvoidanceForMilliseconds;
		public int unitsPerSpawn;
		public long spellRadius;
		public int spawnPattern;
		public long spawnPositionOffset;
		public int spawnedUnitLevel;
		public long effectDisplayDuration;
		public bool spawnRandomRotation;
	}

	public class ProtectionCardStat : RadiusSpellCardStat
	{
		public long circleDuration;
	}

	public class ContagionCardStat : RadiusSpellCardStat
	{
		public int numberOfTicks;
		public int spreadChance;
		public long secondaryRadius;
		public long tickDuration;
		public long damagePerTick;
		public long titanDamagePerTick;
	}

	public class GrowCardStat : RadiusSpellCardStat
	{
	}

	public class ColdsnapCardStat : RadiusSpellCardStat
	{
	}

	public class FireballCardStat : CardStat
	{
	}

	public class HasteCardStat : CardStat
	{
	}

	public class ArcaneAegisCardStat : CardStat
	{
	}

	public class TidalWaveCardStat : CardStat
	{
	}

	public class ChainLightningCardStat : CardStat
	{
	}

	public class HealingRayCardStat : CardStat
	{
	}

	public class SludgeCardStat : CardStat
	{
	}

	public class HoldTheLineCardStat : CardStat
	{
	}

	public class ReinforceCardStat : CardStat
	{
	}

	public class ShieldBreakCardStat : CardStat
	{
	}

	public class EnrageCardStat : CardStat
	{
	}

	public class RecallCardStat : CardStat
	{
	}

	public class ArrowStormCardStat : CardStat
	{
	}

	public class GravityWellCardStat : CardStat
	{
	}

	public class WispCardStat : CardStat
	{
	}

	public class WallCardStat : CardStat
	{
	}

	public class FireStormCardStat : CardStat
	{
	}

	public class PortalCardStat : CardStat
	{
	}

	public class BlizzardCardStat : CardStat
	{
	}

	public class HealingCircleCardStat : CardStat
	{
	}

	public class BoulderCardStat : CardStat
	{
	}
}
