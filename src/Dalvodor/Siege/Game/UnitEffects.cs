using System;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// An effect that lasts millisecondsTillEffectExpires and is then removed from its unit.
	/// </summary>
	public abstract class TimeLimitedEffect : IUnitEffect
	{
		public long millisecondsTillEffectExpires;
		protected IUnitEffectVisualizer effectVisualizer;

		public virtual bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			millisecondsTillEffectExpires -= elapsedMilliseconds;
			return millisecondsTillEffectExpires > 0;
		}

		public virtual void EffectAdded(Unit unit)
		{
		}

		public virtual void EffectRemoved(Unit unit)
		{
		}

		protected void ShowEffect(Unit unit, GameConstants.UnitEffectId effectId)
		{
			if (unit.gameSimulationContext.unitVisualizerFactory != null) {
				effectVisualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(effectId, unit);
			}
		}

		protected void HideEffect()
		{
			if (effectVisualizer != null) {
				effectVisualizer.RemoveEffect();
				effectVisualizer = null;
			}
		}
	}

	/// <summary>
	/// An effect a spell put on the unit, which dispelling removes.
	/// </summary>
	public interface IUnitSpellEffect : IUnitEffect
	{
	}

	/// <summary>
	/// Holds the unit in place and breaks off its attack while it lasts.
	/// </summary>
	public class StunEffect : TimeLimitedEffect
	{
		public GameConstants.UnitEffectId effectId;

		public override void EffectAdded(Unit unit)
		{
			unit.unitMovement.SetImmobilized(unit);
			if (unit.unitAttack != null) {
				unit.unitAttack.InterruptAttacks(unit);
			}
			ShowEffect(unit, effectId);
		}

		public override void EffectRemoved(Unit unit)
		{
			unit.unitMovement.CancelImmobilized(unit);
			HideEffect();
		}
	}

	/// <summary>
	/// More damage dealt and a faster walk, both per-mille increases.
	/// </summary>
	public class BerserkUnitEffect : TimeLimitedEffect
	{
		public long damageMultiplierIncrease;
		public long moveSpeedMultiplierIncrease;

		public override void EffectAdded(Unit unit)
		{
			unit.unitLife.AddDamageMutiplier(damageMultiplierIncrease);
			if (unit.unitStatsModifier.moveStat != null) {
				unit.unitStatsModifier.moveStat.moveSpeed.AddMutiplier(1000 + moveSpeedMultiplierIncrease);
			}
		}

		public override void EffectRemoved(Unit unit)
		{
			unit.unitLife.SubtractDamageMultiplier(damageMultiplierIncrease);
			if (unit.unitStatsModifier.moveStat != null) {
				unit.unitStatsModifier.moveStat.moveSpeed.RemoveMultiplier(1000 + moveSpeedMultiplierIncrease);
			}
		}
	}

	/// <summary>
	/// An aura for the unit's life: every tick, damage to each unit within the radius that passes
	/// both checks.
	/// </summary>
	public class CorruptRadiusEffect : IUnitEffect
	{
		public long tickDuration;
		public long damagePerTick;
		public long effectRadius;
		public GameConstants.UnitEffectId effectId;
		public Predicate<int> FlagValidityCheck;
		public Predicate<Unit> UnitValidityCheck;
		private long elapsed;
		private IUnitEffectVisualizer effectVisualizer;
		private readonly OverlapCircle area = new OverlapCircle();

		public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			elapsed += elapsedMilliseconds;
			while (tickDuration > 0 && elapsed >= tickDuration) {
				elapsed -= tickDuration;
				area.centerPoint = unit.Position;
				area.shapeRadius = effectRadius;
				foreach (var spatialObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(area, FlagValidityCheck)) {
					Unit victim = spatialObject as Unit;
					if (victim != null && UnitValidityCheck(victim)) {
						victim.unitLife.TakeDamage(victim, damagePerTick);
					}
				}
				if (effectVisualizer != null) effectVisualizer.TickEffect();
			}
			return true;
		}

		public void EffectAdded(Unit unit)
		{
			if (unit.gameSimulationContext.unitVisualizerFactory != null) {
				effectVisualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(effectId, unit);
			}
		}

		public void EffectRemoved(Unit unit)
		{
			if (effectVisualizer != null) effectVisualizer.RemoveEffect();
		}
	}

	/// <summary>
	/// Less damage taken (per-mille decreases), by the kind of the unit hit: buildings, titans, others.
	/// </summary>
	public class ProtectionUnitEffect : TimeLimitedEffect
	{
		public long damageTakenMultiplierDecrease;
		public long damageTakenByBuildingsMultiplierDecrease;
		public long damageTakenByTitansMultiplierDecrease;
		public GameConstants.UnitEffectId effectId;

		public override void EffectAdded(Unit unit)
		{
			ShowEffect(unit, effectId);
		}

		public override void EffectRemoved(Unit unit)
		{
			HideEffect();
		}

		public static long ReduceDamage(Unit fromUnit, Unit toUnit, long damage)
		{
			foreach (var protection in toUnit.GetUnitEffects<ProtectionUnitEffect>()) {
				long decrease = toUnit.unitStatsModifier.lifeStat.isBuilding ? protection.damageTakenByBuildingsMultiplierDecrease
					: toUnit.unitStatsModifier.lifeStat.isTitan ? protection.damageTakenByTitansMultiplierDecrease : protection.damageTakenMultiplierDecrease;
				damage = damage * Math.Max(0, 1000 - decrease) / 1000;
			}
			return damage;
		}
	}

	/// <summary>
	/// Armour worth armorAddPercent (per-mille) of the unit's maximum health, for its life.
	/// </summary>
	public class ArmorEffect : IUnitEffect
	{
		public long armorAddPercent;

		public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			return true;
		}

		public void EffectAdded(Unit unit)
		{
			unit.unitLife.AddArmorPercent(armorAddPercent);
		}

		public void EffectRemoved(Unit unit)
		{
			unit.unitLife.RemoveArmor(unit.unitStatsModifier.lifeStat.maxHealth * armorAddPercent / 1000);
		}
	}

	/// <summary>
	/// While it lasts, spells leave the unit alone.
	/// </summary>
	public class SpellImmunityEffect : TimeLimitedEffect
	{
	}

	/// <summary>
	/// The unit turns on its own side while it lasts.
	/// </summary>
	public class ConfusionUnitEffect : TimeLimitedEffect
	{
		private Predicate<int> ownPredicate;

		public override void EffectAdded(Unit unit)
		{
			TargetSearchStatModifier search = unit.unitStatsModifier.targetSearchStat;
			if (search == null) {
				return;
			}
			ownPredicate = search.targetVerificationPredicate;
			int confusedFlags = (search.targetSearchFlags & ~(GameConstants.Player0Flag | GameConstants.Player1Flag)) | GameConstants.SideFlag(unit.playerIndex);
			search.targetVerificationPredicate = flags => GameConstants.DoesTargetObjectMatchSearchFlags(flags, confusedFlags);
			if (unit.unitAttack != null) unit.unitAttack.InterruptAttacks(unit);
		}

		public override void EffectRemoved(Unit unit)
		{
			if (ownPredicate == null) {
				return;
			}
			unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate = ownPredicate;
			if (unit.Alive && unit.unitAttack != null) unit.unitAttack.InterruptAttacks(unit);
		}
	}

	/// <summary>
	/// Hits heal the unit instead, by reverseDamageMultiplier per-mille of the damage.
	/// </summary>
	public class ReverseDamageEffect : TimeLimitedEffect
	{
		public int reverseDamageMultiplier;
		public GameConstants.UnitEffectId unitEffectId;

		public override void EffectAdded(Unit unit)
		{
			unit.unitLife.IncreaseReverseDamageMultiplier(reverseDamageMultiplier);
			ShowEffect(unit, unitEffectId);
		}

		public override void EffectRemoved(Unit unit)
		{
			unit.unitLife.DecreaseReverseDamageMultiplier(reverseDamageMultiplier);
			HideEffect();
		}
	}

	/// <summary>
	/// Damage every tickDuration while it lasts, by the unit's kind. As a hit's effect, each unit
	/// hit gets its own copy.
	/// </summary>
	public class DamageOverTimeEffect : TimeLimitedEffect, IDamageEffect
	{
		public long tickDuration;
		public long damagePerTick;
		public long damagePerTickVsTitan;
		public long damagePerTickVsBuilding;
		private long elapsed;

		public override bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			elapsed += elapsedMilliseconds;
			while (tickDuration > 0 && elapsed >= tickDuration && unit.Alive) {
				elapsed -= tickDuration;
				long damage = unit.unitStatsModifier.lifeStat.isBuilding ? damagePerTickVsBuilding
					: unit.unitStatsModifier.lifeStat.isTitan ? damagePerTickVsTitan : damagePerTick;
				unit.unitLife.TakeDamage(unit, damage);
			}
			return base.UpdateEffect(unit, elapsedMilliseconds);
		}

		public void ApplyEffect(Unit fromUnit, Unit toUnit)
		{
			toUnit.AddEffect(new DamageOverTimeEffect {
				millisecondsTillEffectExpires = millisecondsTillEffectExpires,
				tickDuration = tickDuration,
				damagePerTick = damagePerTick,
				damagePerTickVsTitan = damagePerTickVsTitan,
				damagePerTickVsBuilding = damagePerTickVsBuilding
			});
		}
	}
}
