/*
 * Keeps one unit's health and armour in milli-units and sends every hit, heal and knockback
 * through them. A hit first passes the alive, immunity and non-positive checks. It is then either
 * turned into healing by the reverse-damage multiplier, or it spends armour before the rest
 * reaches LoseLife. LoseLife notifies the visualizer and attack, clamps life at zero and calls
 * Die. Initialize must run before any heal or fraction, because MaxHealth reads the stats of the
 * unit stored there, not of the unit argument. Immunity and reverse damage are counters, so
 * overlapping effects each add and later remove their own share.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Health in milli-units. Armour is spent before health; reverse damage turns a hit into
	/// healing; while immune nothing hurts. The damage multiplier and divisor scale the damage
	/// this unit deals (see Unit.AdjustDamageDealt).
	/// </summary>
	public class UnitLife : IUnitLife
	{
		private long life;
		private long armor;
		private long damageMultiplier = 1000;
		private long damageDivisor = 1000;
		private int immunity;
		private int reverseDamageMultiplier;
		private Unit unit;

		public long currentLife { get { return life; } }
		/// <summary>
		/// Per-mille share of maximum health: 2500 life of 10000 gives 250; the Max(1, …) keeps a
		/// zero maximum from dividing by zero.
		/// </summary>
		public long currentLifeFraction { get { return life * 1000 / System.Math.Max(1, MaxHealth); } }
		public long currentArmor { get { return armor; } }
		public long currentArmorFraction { get { return armor * 1000 / System.Math.Max(1, MaxHealth); } }
		/// <summary>
		/// Per-mille ratio of the two counters: multiplier 1500 over divisor 1000 gives 1500, and
		/// over divisor 2000 gives 750.
		/// </summary>
		public long currentDamageMultiplier { get { return damageMultiplier * 1000 / damageDivisor; } }

		private long MaxHealth { get { return unit.unitStatsModifier.lifeStat.maxHealth; } }

		public void Initialize(Unit unit)
		{
			this.unit = unit;
			life = MaxHealth;
		}

		public void TakeDamage(Unit unit, long damage)
		{
			// Zero or negative damage does nothing here, so a negative amount can never act as
			// healing.
			if (!unit.Alive || immunity > 0 || damage <= 0) {
				return;
			}
			if (reverseDamageMultiplier > 0) {
				// The multiplier is per mille: at 500, a 2000 hit heals 1000, and armour is left
				// untouched.
				HealDamage(unit, damage * reverseDamageMultiplier / 1000);
				return;
			}
			// Armour 300 against damage 1000 leaves armour 0 and takes 700 from life; if armour
			// covers it all, LoseLife still runs with 0 and the visualizer is still told.
			long absorbed = System.Math.Min(armor, damage);
			armor -= absorbed;
			LoseLife(unit, damage - absorbed);
		}

		public void TakeUnresistableDamage(Unit unit, long damage)
		{
			if (!unit.Alive || immunity > 0 || damage <= 0) {
				return;
			}
			// Skips armour and reverse damage, but immunity still blocks it.
			LoseLife(unit, damage);
		}

		private void LoseLife(Unit unit, long damage)
		{
			// Life may go below zero here for a moment; the check below clamps it to 0 before Die.
			life -= damage;
			if (unit.unitVisualizer != null) {
				unit.unitVisualizer.HandleDamage();
				unit.unitVisualizer.HandleHealthChange();
			}
			if (unit.unitAttack != null) {
				unit.unitAttack.HandleHealthChange(unit);
			}
			if (life <= 0) {
				life = 0;
				unit.Die();
			}
		}

		public void TakeDamageAndKnockback(Unit unit, long damage, Vector2Fixed knockbackDirection, int knockbackSpeed, int knockbackDuration)
		{
			TakeDamage(unit, damage);
			// Knockback also applies when immunity or zero damage made TakeDamage ignore the hit,
			// since the unit is still alive.
			if (unit.Alive) {
				// The direction is normalized, so only knockbackSpeed sets how fast the unit is
				// pushed.
				unit.unitMovement.ForceMovement(unit, knockbackDuration, knockbackDirection.Normalized * knockbackSpeed);
				var movementVisualizer = unit.unitVisualizer as IUnitMovementVisualizer;
				if (movementVisualizer != null) {
					movementVisualizer.ApplyVisualizerKnockback(knockbackDirection, knockbackDuration, knockbackSpeed);
				}
			}
		}

		/// <summary>
		/// Heal-dampening effects each take their percent off the amount.
		/// </summary>
		public void HealDamage(Unit unit, long millihealthHealed)
		{
			if (!unit.Alive) {
				return;
			}
			foreach (var dampen in unit.GetUnitEffects<IUnitHealDampenEffect>()) {
				// Reductions multiply rather than add: two 50% effects leave 25% of the heal, and
				// integer division rounds down.
				millihealthHealed = millihealthHealed * (100 - dampen.GetPercentHealingReduced()) / 100;
			}
			// A negative amount becomes 0, and the result never exceeds MaxHealth.
			life = System.Math.Min(MaxHealth, life + System.Math.Max(0, millihealthHealed));
			if (unit.unitVisualizer != null) {
				unit.unitVisualizer.HandleHealthChange();
			}
		}

		public void HealDamagePercent(Unit unit, long millimultiplierHealed, long maxMillidamageHealed)
		{
			// With MaxHealth 10000 and 200 per mille this asks for 2000, or for
			// maxMillidamageHealed if that is smaller.
			HealDamage(unit, System.Math.Min(MaxHealth * millimultiplierHealed / 1000, maxMillidamageHealed));
		}

		public void HealToMaxHealth(Unit unit)
		{
			// Heal dampening still applies, so a dampened unit may end below its maximum.
			HealDamage(unit, MaxHealth - life);
		}

		public void AddDamageMutiplier(long multiplier) { damageMultiplier += multiplier; }
		public void SubtractDamageMultiplier(long multiplier) { damageMultiplier -= multiplier; }
		public void AddDamageDivisor(long divisor) { damageDivisor += divisor; }
		public void SubtractDamageDivisor(long divisor) { damageDivisor -= divisor; }

		public void SetDamageImmune() { immunity++; }

		public void RemoveDamageImmune()
		{
			// Stops at zero, so extra removals can't leave the unit needing extra sets before
			// immunity takes hold again.
			if (immunity > 0) {
				immunity--;
			}
		}

		public void IncreaseReverseDamageMultiplier(int damageMultiplier) { reverseDamageMultiplier += damageMultiplier; }
		public void DecreaseReverseDamageMultiplier(int damageMultiplier) { reverseDamageMultiplier -= damageMultiplier; }

		public void AddArmor(long armorPoints) { armor += armorPoints; }

		/// <summary>
		/// Armour worth a per-mille share of the unit's maximum health.
		/// </summary>
		public void AddArmorPercent(long armorPercent) { armor += MaxHealth * armorPercent / 1000; }

		/// <summary>
		/// Never leaves armour negative. By contrast, AddArmorPercent with MaxHealth 10000 and 250
		/// adds 2500.
		/// </summary>
		public void RemoveArmor(long armorPoints) { armor = System.Math.Max(0, armor - armorPoints); }
	}
}
