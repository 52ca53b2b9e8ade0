using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A card's stats for one player at one level, read from CardRule.Stats[key][level]. Units:
	/// milli-units, ms, per-mille.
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

		protected int Read(CardRule cardRule, string key)
		{
			return cardRule.Stats[key][cardLevel];
		}

		/// <summary>
		/// For keys a card may leave out.
		/// </summary>
		protected int ReadOptional(CardRule cardRule, string key, int defaultValue)
		{
			return cardRule.Stats.ContainsKey(key) ? cardRule.Stats[key][cardLevel] : defaultValue;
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

	/// <summary>
	/// A spell over a circle of "radius" round the point it is played at.
	/// </summary>
	public class RadiusSpellCardStat : CardStat
	{
		public OverlapCircle effectArea = new OverlapCircle();

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			effectArea.shapeRadius = Read(cardRule, "radius");
		}
	}

	/// <summary>
	/// A radius spell that hurts: damage to troops, buildings (default: damage) and titans
	/// (default: damage).
	/// </summary>
	public class DamageSpellCardStat : RadiusSpellCardStat
	{
		public long damage;
		public long damageVsBuilding;
		public long damageVsTitan;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			damage = Read(cardRule, "damage");
			damageVsBuilding = ReadOptional(cardRule, "damageVsBuilding", (int)damage);
			damageVsTitan = ReadOptional(cardRule, "damageVsTitan", (int)damage);
		}

		public long DamageAgainst(Unit unit)
		{
			if (unit.unitStatsModifier.lifeStat.isBuilding) return damageVsBuilding;
			if (unit.unitStatsModifier.lifeStat.isTitan) return damageVsTitan;
			return damage;
		}
	}

	/// <summary>
	/// A radius spell that lasts "duration".
	/// </summary>
	public class TimedSpellCardStat : RadiusSpellCardStat
	{
		public long duration;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			duration = Read(cardRule, "duration");
		}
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

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			unitId = cardRule.SpawnsUnit;
			spawnInMilliseconds = ReadOptional(cardRule, "spawnInMilliseconds", 0);
			noAvoidanceForMilliseconds = ReadOptional(cardRule, "noAvoidanceForMilliseconds", 0);
			unitsPerSpawn = Read(cardRule, "unitsPerSpawn");
			spellRadius = Read(cardRule, "radius");
			spawnPattern = Read(cardRule, "spawnPattern");
			spawnPositionOffset = ReadOptional(cardRule, "spawnPositionOffset", 0);
			spawnedUnitLevel = cardLevel;
			effectDisplayDuration = ReadOptional(cardRule, "effectDisplayDuration", 0);
			spawnRandomRotation = ReadOptional(cardRule, "spawnRandomRotation", 0) != 0;
		}
	}

	/// <summary>
	/// A shrinking circle (over circleDuration) whose own units take less damage, for
	/// effectDuration after they were last inside.
	/// </summary>
	public class ProtectionCardStat : RadiusSpellCardStat
	{
		public long circleDuration;
		public long effectDuration;
		public long damageTakenMultiplierDecrease;
		public long damageTakenByBuildingsMultiplierDecrease;
		public long damageTakenByTitansMultiplierDecrease;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			circleDuration = Read(cardRule, "circleDuration");
			effectDuration = Read(cardRule, "effectDuration");
			damageTakenMultiplierDecrease = Read(cardRule, "damageTakenMultiplierDecrease");
			damageTakenByBuildingsMultiplierDecrease = ReadOptional(cardRule, "damageTakenByBuildingsMultiplierDecrease", (int)damageTakenMultiplierDecrease);
			damageTakenByTitansMultiplierDecrease = ReadOptional(cardRule, "damageTakenByTitansMultiplierDecrease", (int)damageTakenMultiplierDecrease);
		}
	}

	public class ContagionCardStat : RadiusSpellCardStat
	{
		public int numberOfTicks;
		public int spreadChance;
		public long secondaryRadius;
		public long tickDuration;
		public long damagePerTick;
		public long titanDamagePerTick;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			numberOfTicks = Read(cardRule, "numberOfTicks");
			spreadChance = Read(cardRule, "spreadChance");
			secondaryRadius = Read(cardRule, "secondaryRadius");
			tickDuration = Read(cardRule, "tickDuration");
			damagePerTick = Read(cardRule, "damagePerTick");
			titanDamagePerTick = ReadOptional(cardRule, "titanDamagePerTick", (int)damagePerTick);
		}
	}

	/// <summary>
	/// Own units grow levelAdjustment levels stronger (health and damage) for the duration.
	/// </summary>
	public class GrowCardStat : TimedSpellCardStat
	{
		public int levelAdjustment;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			levelAdjustment = Read(cardRule, "levelAdjustment");
		}
	}

	/// <summary>
	/// Damage, then the enemies are frozen for effectDuration.
	/// </summary>
	public class ColdsnapCardStat : DamageSpellCardStat
	{
		public long effectDuration;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			effectDuration = Read(cardRule, "effectDuration");
		}
	}

	public class FireballCardStat : DamageSpellCardStat
	{
	}

	public class HasteCardStat : TimedSpellCardStat
	{
		public long moveSpeedMultiplierIncrease;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			moveSpeedMultiplierIncrease = Read(cardRule, "moveSpeedMultiplierIncrease");
		}
	}

	/// <summary>
	/// Own units cannot be hurt for the duration.
	/// </summary>
	public class ArcaneAegisCardStat : TimedSpellCardStat
	{
	}

	/// <summary>
	/// Damage and a knockback away from the caster's castle.
	/// </summary>
	public class TidalWaveCardStat : DamageSpellCardStat
	{
		public int knockbackVelocity;
		public int knockbackDuration;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			knockbackVelocity = Read(cardRule, "knockbackVelocity");
			knockbackDuration = Read(cardRule, "knockbackDuration");
		}
	}

	/// <summary>
	/// Strikes the enemy nearest the point, then jumps jumpCount times to the nearest enemy not
	/// yet struck within jumpRadius, each jump's damage times jumpDamageMultiplier (per-mille).
	/// </summary>
	public class ChainLightningCardStat : DamageSpellCardStat
	{
		public int jumpCount;
		public long jumpRadius;
		public long jumpDamageMultiplier;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			jumpCount = Read(cardRule, "jumpCount");
			jumpRadius = Read(cardRule, "jumpRadius");
			jumpDamageMultiplier = Read(cardRule, "jumpDamageMultiplier");
		}
	}

	/// <summary>
	/// Heals own units healPercent (per-mille) of their maximum health, at most maxHeal each.
	/// </summary>
	public class HealingRayCardStat : RadiusSpellCardStat
	{
		public long healPercent;
		public long maxHeal;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			healPercent = Read(cardRule, "healPercent");
			maxHeal = Read(cardRule, "maxHeal");
		}
	}

	/// <summary>
	/// A field on the ground: enemy ground troops inside are slowed and healed less while they
	/// stay, and for effectDuration after.
	/// </summary>
	public class SludgeCardStat : TimedSpellCardStat
	{
		public long tickDuration;
		public long effectDuration;
		public long moveSpeedMultiplierDecrease;
		public long healingReducedPercent;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			tickDuration = Read(cardRule, "tickDuration");
			effectDuration = Read(cardRule, "effectDuration");
			moveSpeedMultiplierDecrease = Read(cardRule, "moveSpeedMultiplierDecrease");
			healingReducedPercent = Read(cardRule, "healingReducedPercent");
		}
	}

	/// <summary>
	/// Own units gain armour worth armorPercentAdd (per-mille) of their health for the duration.
	/// </summary>
	public class HoldTheLineCardStat : TimedSpellCardStat
	{
		public long armorPercentAdd;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			armorPercentAdd = Read(cardRule, "armorPercentAdd");
		}
	}

	/// <summary>
	/// spawnCount of the card's unit where it is played, on the caster's side.
	/// </summary>
	public class ReinforceCardStat : CardStat
	{
		public int unitId;
		public int spawnCount;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			unitId = cardRule.SpawnsUnit;
			spawnCount = Read(cardRule, "spawnCount");
		}
	}

	/// <summary>
	/// Takes enemies' armour and the spell effects on them, then damages them.
	/// </summary>
	public class ShieldBreakCardStat : DamageSpellCardStat
	{
	}

	public class EnrageCardStat : TimedSpellCardStat
	{
		public long damageMultiplierIncrease;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			damageMultiplierIncrease = Read(cardRule, "damageMultiplierIncrease");
		}
	}

	/// <summary>
	/// After the duration, own troops in the circle are back at their castle.
	/// </summary>
	public class RecallCardStat : TimedSpellCardStat
	{
	}

	/// <summary>
	/// volleyCount volleys, one every tickDuration, each striking the enemies in the circle.
	/// </summary>
	public class ArrowStormCardStat : DamageSpellCardStat
	{
		public long tickDuration;
		public int volleyCount;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			tickDuration = Read(cardRule, "tickDuration");
			volleyCount = Read(cardRule, "volleyCount");
		}
	}

	/// <summary>
	/// Enemies in the circle are pulled toward its centre at pullVelocity for the duration.
	/// </summary>
	public class GravityWellCardStat : TimedSpellCardStat
	{
		public long pullVelocity;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			pullVelocity = Read(cardRule, "pullVelocity");
		}
	}

	/// <summary>
	/// Enemy troops in the circle are confused (turn on their own side) for the duration.
	/// </summary>
	public class WispCardStat : TimedSpellCardStat
	{
	}

	/// <summary>
	/// spawnCount wall segments (the card's unit) side by side across the field, standing for
	/// the duration.
	/// </summary>
	public class WallCardStat : CardStat
	{
		public int unitId;
		public int spawnCount;
		public long duration;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			unitId = cardRule.SpawnsUnit;
			spawnCount = Read(cardRule, "spawnCount");
			duration = Read(cardRule, "duration");
		}
	}

	/// <summary>
	/// Enemy ground troops in the circle take damage every tickDuration for the duration.
	/// </summary>
	public class FireStormCardStat : DamageSpellCardStat
	{
		public long duration;
		public long tickDuration;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			duration = Read(cardRule, "duration");
			tickDuration = Read(cardRule, "tickDuration");
		}
	}

	/// <summary>
	/// For the duration, the caster's castle spawns come out where the portal stands.
	/// </summary>
	public class PortalCardStat : CardStat
	{
		public long duration;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			duration = Read(cardRule, "duration");
		}
	}

	/// <summary>
	/// Every tickDuration for the duration: damage to the enemies in the circle, which are slowed
	/// for effectDuration.
	/// </summary>
	public class BlizzardCardStat : DamageSpellCardStat
	{
		public long duration;
		public long tickDuration;
		public long effectDuration;
		public long moveSpeedMultiplierDecrease;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			duration = Read(cardRule, "duration");
			tickDuration = Read(cardRule, "tickDuration");
			effectDuration = Read(cardRule, "effectDuration");
			moveSpeedMultiplierDecrease = Read(cardRule, "moveSpeedMultiplierDecrease");
		}
	}

	/// <summary>
	/// Own units in the circle heal healPerTick every tickDuration for the duration.
	/// </summary>
	public class HealingCircleCardStat : TimedSpellCardStat
	{
		public long tickDuration;
		public long healPerTick;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			tickDuration = Read(cardRule, "tickDuration");
			healPerTick = Read(cardRule, "healPerTick");
		}
	}

	/// <summary>
	/// A boulder of the circle's radius rolls from the point toward the enemy at rollVelocity for
	/// rollDuration, hitting each enemy ground unit in its way once: damage and a knockback.
	/// </summary>
	public class BoulderCardStat : DamageSpellCardStat
	{
		public long rollVelocity;
		public long rollDuration;
		public int knockbackVelocity;
		public int knockbackDuration;

		public override void Initialize(CardRule cardRule, int playerIndex, int cardLevel)
		{
			base.Initialize(cardRule, playerIndex, cardLevel);
			rollVelocity = Read(cardRule, "rollVelocity");
			rollDuration = Read(cardRule, "rollDuration");
			knockbackVelocity = Read(cardRule, "knockbackVelocity");
			knockbackDuration = Read(cardRule, "knockbackDuration");
		}
	}
}
