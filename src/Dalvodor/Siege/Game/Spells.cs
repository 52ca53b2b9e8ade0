/*
 * Card spells cast into the lockstep battle. Each card's Initialize calls Cast first, which sets
 * the context, the player and the visualizer, and then acts. Instant spells hit or buff the units
 * UnitsInCircle finds and call Finish at once. Timed spells schedule Finish through
 * ApplyActionAfterDuration. FieldSpell subclasses register as simulants that run Frame every
 * update and Tick at intervals until their time ends. Effects go through AddEffect so the
 * visualizer can show them and Finish can clear them. The effect classes apply their change when
 * added and undo it when removed.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A played card in battle. It shows itself through the spell visualizer when the match has
	/// one (headless it has none) and picks the units it touches from the spatial partition.
	/// </summary>
	public class Spell
	{
		protected GameSimulationContext context;
		protected int playerIndex;
		protected ISpellVisualizer visualizer;
		/// <summary>
		/// Every unit given a shown effect, dead ones included, so Finish can clear each of them.
		/// </summary>
		private readonly List<Unit> shownOn = new List<Unit>();
		/// <summary>
		/// One overlap shape is reused for every query of this spell; each query sets its centre
		/// and radius first.
		/// </summary>
		private readonly OverlapCircle area = new OverlapCircle();

		protected void Cast(GameSimulationContext context, int playerIndex, CardStat cardStat, Vector2Fixed position)
		{
			this.context = context;
			this.playerIndex = playerIndex;
			RadiusSpellCardStat radiusStat = cardStat as RadiusSpellCardStat;
			if (radiusStat != null) {
				// The cast point is written into the stat's effect area, which UnitsInArea reads
				// back.
				radiusStat.effectArea.centerPoint = position;
			}
			// With no factory, or a factory that returns null, visualizer stays null and every
			// display step is skipped.
			if (context.spellVisualizerFactory != null) {
				visualizer = context.spellVisualizerFactory.CreateVisualizer(cardStat.spellId, this);
				if (visualizer != null) {
					visualizer.InitializeFieldEffect(cardStat, position);
				}
			}
		}

		/// <summary>
		/// Units on the field (deploying ones too) within the circle, in the given layers: the
		/// caster's own, or the other side's that are not immune to spells.
		/// </summary>
		protected List<Unit> UnitsInCircle(Vector2Fixed center, long radius, bool own, int layers = GameConstants.GroundFlag | GameConstants.AirFlag)
		{
			// The side flag picks whose units count: the caster's index for own units, otherwise
			// the other of the two players, 1 - index.
			int searchFlags = GameConstants.SideFlag(own ? playerIndex : 1 - playerIndex) | layers;
			area.centerPoint = center;
			area.shapeRadius = radius;
			var units = new List<Unit>();
			foreach (var spatialObject in context.spatialPartition.ListOverlappedObjects(area, flags => GameConstants.DoesTargetObjectMatchPhysicalSearchFlags(flags, searchFlags))) {
				Unit unit = spatialObject as Unit;
				// Spell immunity is checked only for enemies; own units are always included.
				if (unit != null && (own || unit.GetUnitEffect<SpellImmunityEffect>() == null)) {
					units.Add(unit);
				}
			}
			return units;
		}

		protected List<Unit> UnitsInArea(RadiusSpellCardStat cardStat, bool own)
		{
			return UnitsInCircle(cardStat.effectArea.centerPoint, cardStat.effectArea.shapeRadius, own);
		}

		protected static bool IsTroop(Unit unit)
		{
			return !unit.unitStatsModifier.lifeStat.isBuilding;
		}

		protected void AddEffect(Unit unit, IUnitEffect unitEffect)
		{
			// The effect is applied even when nothing is shown; only the display bookkeeping
			// depends on the visualizer.
			unit.AddEffect(unitEffect);
			if (visualizer != null) {
				shownOn.Add(unit);
				visualizer.InitializeUnitEffect(unit);
			}
		}

		/// <summary>
		/// Ends what the spell shows, on the units that died under it too.
		/// </summary>
		protected void Finish()
		{
			// visualizer is set to null at the end, so a second call to Finish does nothing.
			if (visualizer == null) {
				return;
			}
			foreach (Unit unit in shownOn) {
				visualizer.RemoveUnitEffectNow(unit);
			}
			visualizer.RemoveFieldEffectNow();
			visualizer = null;
		}

		protected void FinishAfter(long milliseconds)
		{
			// The display ends when this time passes on the simulation clock, independently of the
			// effects' own expiry.
			ApplyActionAfterDuration.ScheduleAction(context, (int)milliseconds, Finish);
		}

		/// <summary>
		/// Each own unit in the circle gets an effect for the spell's duration.
		/// </summary>
		protected void BuffOwnUnits(TimedSpellCardStat cardStat, Func<TimeLimitedEffect> createEffect)
		{
			// Units are chosen once, at cast. Units that enter the circle later get nothing.
			foreach (Unit unit in UnitsInArea(cardStat, true)) {
				TimeLimitedEffect unitEffect = createEffect();
				unitEffect.millisecondsTillEffectExpires = cardStat.duration;
				AddEffect(unit, unitEffect);
			}
			FinishAfter(cardStat.duration);
		}

		/// <summary>
		/// Where the i-th of several units stands: beside the point, alternating right and left.
		/// </summary>
		protected static Vector2Fixed SideBySide(Vector2Fixed position, int index, long unitRadius)
		{
			// Index 0 stays on the point. Odd indexes step toward negative x and even ones toward
			// positive x, one diameter per step. Example: i = 3 gives (3 + 1) / 2 = 2 steps times
			// -1, an x offset of -4 radii.
			return position + new Vector2Fixed((index + 1) / 2 * (index % 2 == 0 ? 1 : -1) * unitRadius * 2, 0);
		}

		protected Vector2Fixed Forward()
		{
			// Length 1000 along +Y for player 0 and along -Y for player 1.
			return new Vector2Fixed(0, playerIndex == 0 ? 1000 : -1000);
		}
	}

	/// <summary>
	/// A spell that stays on the field: it acts every frame (Frame) and every tickDuration (Tick)
	/// until its time is up.
	/// </summary>
	public abstract class FieldSpell : Spell, ILockstepSimulant
	{
		protected Vector2Fixed center;
		protected long radius;
		protected long remainingMilliseconds;
		private long tickDuration;
		private long tickElapsed;
		/// <summary>
		/// The last effect this spell gave each unit, so repeated ticks extend it instead of
		/// stacking new ones.
		/// </summary>
		private readonly Dictionary<Unit, TimeLimitedEffect> renewed = new Dictionary<Unit, TimeLimitedEffect>();

		protected void Place(Vector2Fixed center, long radius, long duration, long tickDuration)
		{
			this.center = center;
			this.radius = radius;
			remainingMilliseconds = duration;
			this.tickDuration = tickDuration;
			// Registering with the lockstep simulation gets SimulationUpdate called, and
			// SimulationActive turns false once the time is used up.
			context.lockstepSimulation.AddSimulant(this);
		}

		public bool SimulationActive { get { return remainingMilliseconds > 0; } }

		public void SimulationUpdate(long elapsedMilliseconds)
		{
			// Frame and Tick run before the time is reduced, so the final update still acts.
			Frame(elapsedMilliseconds);
			if (tickDuration > 0) {
				tickElapsed += elapsedMilliseconds;
				// The loop runs every tick a long frame covers. Example: 250 ms with tickDuration
				// 100 runs two ticks and carries 50 ms over. A tickDuration of 0 disables ticks.
				while (tickElapsed >= tickDuration) {
					tickElapsed -= tickDuration;
					Tick();
				}
			}
			remainingMilliseconds -= elapsedMilliseconds;
			// The display ends on the update that uses up the time.
			if (remainingMilliseconds <= 0) {
				Finish();
			}
		}

		protected virtual void Frame(long elapsedMilliseconds)
		{
		}

		protected virtual void Tick()
		{
		}

		/// <summary>
		/// Keeps the unit under this spell's effect for the given time from now: the effect it
		/// still has from the spell is renewed, else it gets a new one.
		/// </summary>
		protected void Renew(Unit unit, long duration, Func<TimeLimitedEffect> createEffect)
		{
			TimeLimitedEffect unitEffect;
			// The stored effect is reused only while the unit still holds it; an expired or
			// removed one is replaced by a new effect.
			if (renewed.TryGetValue(unit, out unitEffect) && unit.GetUnitEffects<TimeLimitedEffect>().Contains(unitEffect)) {
				unitEffect.millisecondsTillEffectExpires = duration;
				return;
			}
			unitEffect = createEffect();
			unitEffect.millisecondsTillEffectExpires = duration;
			renewed[unit] = unitEffect;
			AddEffect(unit, unitEffect);
		}

		public ulong ContributeToHash(ulong hashValue)
		{
			hashValue = FNVIncrementalHash.CalculateIncrementalHash(center.X, hashValue);
			hashValue = FNVIncrementalHash.CalculateIncrementalHash(center.Y, hashValue);
			return FNVIncrementalHash.CalculateIncrementalHash(remainingMilliseconds, hashValue);
		}
	}

	/// <summary>
	/// Per-mille changes to the damage a unit deals and its walking speed, given by a spell (so
	/// dispellable); negative increases slow it.
	/// </summary>
	public class SpellBuffEffect : BerserkUnitEffect, IUnitSpellEffect
	{
	}

	/// <summary>
	/// A slow that also takes healingReducedPercent (of 100) off every heal.
	/// </summary>
	public class SludgeEffect : SpellBuffEffect, IUnitHealDampenEffect
	{
		public long healingReducedPercent;

		public long GetPercentHealingReduced()
		{
			return healingReducedPercent;
		}
	}

	public class SpellFrozenEffect : FrozenUnitEffect, IUnitSpellEffect
	{
	}

	public class SpellConfusionEffect : ConfusionUnitEffect, IUnitSpellEffect
	{
	}

	public class SpellProtectionEffect : ProtectionUnitEffect, IUnitSpellEffect
	{
	}

	/// <summary>
	/// Nothing hurts the unit while it lasts.
	/// </summary>
	public class AegisEffect : TimeLimitedEffect, IUnitSpellEffect
	{
		public override void EffectAdded(Unit unit)
		{
			unit.unitLife.SetDamageImmune();
		}

		public override void EffectRemoved(Unit unit)
		{
			unit.unitLife.RemoveDamageImmune();
		}
	}

	/// <summary>
	/// Armour worth armorAddPercent (per-mille) of the unit's maximum health while it lasts.
	/// </summary>
	public class SpellArmorEffect : TimeLimitedEffect, IUnitSpellEffect
	{
		public long armorAddPercent;

		public override void EffectAdded(Unit unit)
		{
			unit.unitLife.AddArmorPercent(armorAddPercent);
		}

		public override void EffectRemoved(Unit unit)
		{
			// Armour removed is maxHealth times per mille. Example: 2000 maximum health with
			// armorAddPercent 100 removes 200.
			unit.unitLife.RemoveArmor(unit.unitStatsModifier.lifeStat.maxHealth * armorAddPercent / 1000);
		}
	}

	/// <summary>
	/// Maximum health, health and damage dealt times multiplier (per-mille) while it lasts.
	/// </summary>
	public class GrowEffect : TimeLimitedEffect, IUnitSpellEffect
	{
		public long multiplier;

		public override void EffectAdded(Unit unit)
		{
			unit.unitStatsModifier.lifeStat.maxHealth.AddMutiplier(multiplier);
			// The maximum is raised first so the new life fits under it. Example: multiplier 1500
			// and 800 life add 800 * 500 / 1000 = 400.
			unit.unitLife.HealDamage(unit, unit.unitLife.currentLife * (multiplier - 1000) / 1000);
			// The damage multiplier takes only the part above 1000, here 500.
			unit.unitLife.AddDamageMutiplier(multiplier - 1000);
		}

		public override void EffectRemoved(Unit unit)
		{
			unit.unitStatsModifier.lifeStat.maxHealth.RemoveMultiplier(multiplier);
			unit.unitLife.SubtractDamageMultiplier(multiplier - 1000);
			// Health above the restored maximum is cut back to it.
			unit.unitLife.HealDamage(unit, 0);
		}
	}

	public class HealingRaySpell : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, HealingRayCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			foreach (Unit unit in UnitsInArea(cardStat, true)) {
				unit.unitLife.HealDamagePercent(unit, cardStat.healPercent, cardStat.maxHeal);
			}
			// An instant spell calls Finish in the same update as the cast, so its display ends at
			// once.
			Finish();
		}
	}

	public class FireballCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, FireballCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			foreach (Unit unit in UnitsInArea(cardStat, false)) {
				// Damage is computed for each unit separately through DamageAgainst.
				unit.unitLife.TakeDamage(unit, cardStat.DamageAgainst(unit));
			}
			Finish();
		}
	}

	public class HasteCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, HasteCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			BuffOwnUnits(cardStat, () => new SpellBuffEffect { moveSpeedMultiplierIncrease = cardStat.moveSpeedMultiplierIncrease });
		}
	}

	public class ColdsnapCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ColdsnapCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			foreach (Unit unit in UnitsInArea(cardStat, false)) {
				unit.unitLife.TakeDamage(unit, cardStat.DamageAgainst(unit));
				// Only units that survive the damage are frozen.
				if (unit.Alive) {
					AddEffect(unit, new SpellFrozenEffect { millisecondsTillEffectExpires = cardStat.effectDuration });
				}
			}
			FinishAfter(cardStat.effectDuration);
		}
	}

	public class ArcaneAegisCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ArcaneAegisCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			BuffOwnUnits(cardStat, () => new AegisEffect());
		}
	}

	public class ChainLightningCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ChainLightningCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			var struck = new List<Unit>();
			Vector2Fixed from = position;
			long reach = cardStat.effectArea.shapeRadius;
			long damageMultiplier = 1000;
			// jump runs from 0 to jumpCount, so up to jumpCount + 1 enemies are hit. The first
			// search is around the cast point within the area radius; later ones are around the
			// last target within jumpRadius.
			for (int jump = 0; jump <= cardStat.jumpCount; jump++) {
				// The nearest enemy not struck yet; the first found wins a tie.
				Unit target = null;
				foreach (Unit unit in UnitsInCircle(from, reach, false)) {
					if (!struck.Contains(unit) && (target == null || (unit.Position - from).SqrLength < (target.Position - from).SqrLength)) {
						target = unit;
					}
				}
				if (target == null) {
					break;
				}
				struck.Add(target);
				target.unitLife.TakeDamage(target, cardStat.DamageAgainst(target) * damageMultiplier / 1000);
				// The multiplier falls per mille at each jump. Example: jumpDamageMultiplier 700
				// gives hits at 1000, 700 and 490 thousandths of DamageAgainst.
				damageMultiplier = damageMultiplier * cardStat.jumpDamageMultiplier / 1000;
				from = target.Position;
				reach = cardStat.jumpRadius;
			}
			Finish();
		}
	}

	public class TidalWaveCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, TidalWaveCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			foreach (Unit unit in UnitsInArea(cardStat, false)) {
				// The knockback pushes along the caster's Forward direction.
				unit.unitLife.TakeDamageAndKnockback(unit, cardStat.DamageAgainst(unit), Forward(), cardStat.knockbackVelocity, cardStat.knockbackDuration);
			}
			Finish();
		}
	}

	public class SludgeCard : FieldSpell
	{
		private SludgeCardStat cardStat;

		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, SludgeCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			this.cardStat = cardStat;
			Place(position, cardStat.effectArea.shapeRadius, cardStat.duration, cardStat.tickDuration);
		}

		protected override void Tick()
		{
			// Only the ground layer is searched, and buildings are skipped below.
			foreach (Unit unit in UnitsInCircle(center, radius, false, GameConstants.GroundFlag)) {
				if (IsTroop(unit)) {
					Renew(unit, cardStat.effectDuration, () => new SludgeEffect { moveSpeedMultiplierIncrease = -cardStat.moveSpeedMultiplierDecrease, healingReducedPercent = cardStat.healingReducedPercent });
				}
			}
		}
	}

	public class ShieldBreakCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ShieldBreakCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			foreach (Unit unit in UnitsInArea(cardStat, false)) {
				unit.unitLife.RemoveArmor(unit.unitLife.currentArmor);
				// Armour and every spell effect, buffs included, are stripped before the damage
				// lands.
				unit.RemoveEffects(unit.GetUnitEffects<IUnitSpellEffect>().ConvertAll<IUnitEffect>(unitEffect => unitEffect));
				unit.unitLife.TakeDamage(unit, cardStat.DamageAgainst(unit));
			}
			Finish();
		}
	}

	public class HoldTheLineCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, HoldTheLineCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			BuffOwnUnits(cardStat, () => new SpellArmorEffect { armorAddPercent = cardStat.armorPercentAdd });
		}
	}

	public class ReinforceCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ReinforceCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			// Passes each unit's milli-mana share of the cost. Example: 3 mana over 3 units gives
			// 1000 each.
			UnitStats unitStats = context.unitFactory.GetUnitStatForSpawn(cardStat.unitId, playerIndex, cardStat.cardLevel, cardStat.manaCost * 1000 / cardStat.spawnCount);
			long unitRadius = unitStats.spatialStat.unitRadius;
			for (int i = 0; i < cardStat.spawnCount; i++) {
				// Positions fan out side by side, then the unit factory restricts each one.
				Vector2Fixed spawnPosition = context.unitFactory.RestrictSpawnPosition(playerIndex, SideBySide(position, i, unitRadius), unitRadius);
				context.unitFactory.SpawnUnitOnFieldUnrestricted(playerIndex, unitStats, spawnPosition);
			}
			Finish();
		}
	}

	public class EnrageCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, EnrageCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			BuffOwnUnits(cardStat, () => new SpellBuffEffect { damageMultiplierIncrease = cardStat.damageMultiplierIncrease });
		}
	}

	public class GrowCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, GrowCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			// Levels scale health and damage alike, by the rule the runes use for damage.
			long multiplier = SiegeRuneImplementation.CalculateLevelDamageMultiplier(cardStat.levelAdjustment);
			BuffOwnUnits(cardStat, () => new GrowEffect { multiplier = multiplier });
			IGrowSpellVisualizer growVisualizer = visualizer as IGrowSpellVisualizer;
			if (growVisualizer != null) {
				// The visual enlargement uses the part above 1000, e.g. 500 for multiplier 1500.
				// The units are queried again in the same update that BuffOwnUnits ran.
				foreach (Unit unit in UnitsInArea(cardStat, true)) {
					growVisualizer.StartEnlargeVisualizer((int)(multiplier - 1000), unit);
				}
			}
		}
	}

	public class RecallCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, RecallCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			// Only troops are chosen, and they are chosen at cast; the move happens after the
			// duration.
			List<Unit> recalled = UnitsInArea(cardStat, true).FindAll(IsTroop);
			ApplyActionAfterDuration.ScheduleAction(context, (int)cardStat.duration, () => {
				foreach (Unit unit in recalled) {
					// Units that died during the delay are skipped.
					if (!unit.Alive) {
						continue;
					}
					// Both the current and the last simulation position are set to the spawn
					// position, and the attack is reset so the unit searches anew from there.
					unit.Position = unit.lastSimulationPosition = context.unitFactory.GetNextUnitSpawnPosition(playerIndex, 0);
					if (unit.unitAttack != null) {
						unit.unitAttack.InterruptAttacks(unit);
					}
				}
				Finish();
			});
		}
	}

	public class ArrowStormCard : FieldSpell
	{
		private ArrowStormCardStat cardStat;

		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ArrowStormCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			this.cardStat = cardStat;
			// The spell lasts exactly volleyCount ticks. Example: 5 volleys of 400 ms give 2000 ms
			// and five Tick calls, the last in the final update.
			Place(position, cardStat.effectArea.shapeRadius, cardStat.volleyCount * cardStat.tickDuration, cardStat.tickDuration);
		}

		protected override void Tick()
		{
			foreach (Unit unit in UnitsInCircle(center, radius, false)) {
				unit.unitLife.TakeDamage(unit, cardStat.DamageAgainst(unit));
			}
		}
	}

	public class GravityWellCard : FieldSpell
	{
		private GravityWellCardStat cardStat;

		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, GravityWellCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			this.cardStat = cardStat;
			// A tick duration of 0 means only Frame acts.
			Place(position, cardStat.effectArea.shapeRadius, cardStat.duration, 0);
		}

		/// <summary>
		/// Each frame, each enemy troop not yet at the centre is moved toward it for that frame.
		/// </summary>
		protected override void Frame(long elapsedMilliseconds)
		{
			foreach (Unit unit in UnitsInCircle(center, radius, false)) {
				Vector2Fixed toCenter = center - unit.Position;
				// Troops within their own radius of the centre are no longer pulled.
				if (IsTroop(unit) && toCenter.Length > unit.RadiusFixed) {
					unit.unitMovement.ForceMovement(unit, elapsedMilliseconds, toCenter.Normalized * cardStat.pullVelocity);
				}
			}
		}
	}

	public class WispCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, WispCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			foreach (Unit unit in UnitsInArea(cardStat, false)) {
				// Only troops are confused.
				if (IsTroop(unit)) {
					AddEffect(unit, new SpellConfusionEffect { millisecondsTillEffectExpires = cardStat.duration });
				}
			}
			FinishAfter(cardStat.duration);
		}
	}

	/// <summary>
	/// Several units at once around the point, in a castle spawn pattern (mirrored for player 1),
	/// each moved up to spawnPositionOffset at random on both axes.
	/// </summary>
	public class SpawnMultiUnitsCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, SpawnMultiUnitsCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			if (cardStat.spawnInMilliseconds > 0) {
				ApplyActionAfterDuration.ScheduleAction(context, (int)cardStat.spawnInMilliseconds, () => Spawn(position, cardStat));
			} else {
				Spawn(position, cardStat);
			}
			// The display lasts until the later of the spawn delay and effectDisplayDuration.
			FinishAfter(Math.Max(cardStat.spawnInMilliseconds, cardStat.effectDisplayDuration));
		}

		private void Spawn(Vector2Fixed position, SpawnMultiUnitsCardStat cardStat)
		{
			UnitStats unitStats = context.unitFactory.GetUnitStatForSpawn(cardStat.unitId, playerIndex, cardStat.spawnedUnitLevel, cardStat.manaCost * 1000 / cardStat.unitsPerSpawn);
			Vector2Fixed[] offsets = GameConstants.spawnPointOffsets[cardStat.spawnPattern];
			int jitter = (int)cardStat.spawnPositionOffset;
			for (int i = 0; i < cardStat.unitsPerSpawn; i++) {
				// Offsets repeat when unitsPerSpawn exceeds the pattern's length.
				Vector2Fixed offset = offsets[i % offsets.Length];
				if (jitter > 0) {
					// Two separate draws, one per axis, each shifted down by jitter so the offset
					// is centred on the pattern point.
					offset += new Vector2Fixed(context.randomSystem.genrand_intToN(jitter * 2 + 1) - jitter, context.randomSystem.genrand_intToN(jitter * 2 + 1) - jitter);
				}
				// Without random rotation, player 0 faces 0 and player 1 faces 180000.
				long rotation = cardStat.spawnRandomRotation ? context.randomSystem.genrand_intToN(360000) : (playerIndex == 1 ? 180000 : 0);
				// Player 1 subtracts the offset, mirroring the pattern through the point.
				Unit unit = context.unitFactory.SpawnUnitOnField(playerIndex, unitStats, playerIndex == 0 ? position + offset : position - offset, rotation);
				if (cardStat.noAvoidanceForMilliseconds > 0) {
					// Landing units hold their spot; others give way to them for that long.
					int avoidancePriority = unit.avoidancePriority;
					unit.avoidancePriority = int.MaxValue;
					// The priority captured before the change is what the scheduled action
					// restores.
					ApplyActionAfterDuration.ScheduleAction(context, (int)cardStat.noAvoidanceForMilliseconds, () => unit.avoidancePriority = avoidancePriority);
				}
			}
		}
	}

	public class WallCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, WallCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			UnitStats unitStats = context.unitFactory.GetUnitStatForSpawn(cardStat.unitId, playerIndex, cardStat.cardLevel, cardStat.manaCost * 1000 / cardStat.spawnCount);
			long width = unitStats.spatialStat.unitRadius * 2;
			var segments = new List<Unit>();
			for (int i = 0; i < cardStat.spawnCount; i++) {
				// Segments are centred on the point, one width apart. Example: 3 segments of width
				// 200 sit at x offsets -200, 0 and +200.
				Vector2Fixed segmentPosition = position + new Vector2Fixed((2 * i - (cardStat.spawnCount - 1)) * width / 2, 0);
				segments.Add(context.unitFactory.SpawnUnitOnFieldUnrestricted(playerIndex, unitStats, segmentPosition));
			}
			ApplyActionAfterDuration.ScheduleAction(context, (int)cardStat.duration, () => {
				foreach (Unit segment in segments) {
					segment.Unspawn();
				}
				Finish();
			});
		}
	}

	public class FireStormCard : FieldSpell
	{
		private FireStormCardStat cardStat;

		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, FireStormCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			this.cardStat = cardStat;
			Place(position, cardStat.effectArea.shapeRadius, cardStat.duration, cardStat.tickDuration);
		}

		protected override void Tick()
		{
			// Only the ground layer is hit, buildings included.
			foreach (Unit unit in UnitsInCircle(center, radius, false, GameConstants.GroundFlag)) {
				unit.unitLife.TakeDamage(unit, cardStat.DamageAgainst(unit));
			}
		}
	}

	public class BlizzardCard : FieldSpell
	{
		private BlizzardCardStat cardStat;

		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, BlizzardCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			this.cardStat = cardStat;
			Place(position, cardStat.effectArea.shapeRadius, cardStat.duration, cardStat.tickDuration);
		}

		protected override void Tick()
		{
			foreach (Unit unit in UnitsInCircle(center, radius, false)) {
				unit.unitLife.TakeDamage(unit, cardStat.DamageAgainst(unit));
				if (unit.Alive) {
					// Only survivors of the tick's damage get the slow renewed.
					Renew(unit, cardStat.effectDuration, () => new SpellBuffEffect { moveSpeedMultiplierIncrease = -cardStat.moveSpeedMultiplierDecrease });
				}
			}
		}
	}

	public class HealingCircleCard : FieldSpell
	{
		private HealingCircleCardStat cardStat;

		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, HealingCircleCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			this.cardStat = cardStat;
			Place(position, cardStat.effectArea.shapeRadius, cardStat.duration, cardStat.tickDuration);
		}

		protected override void Tick()
		{
			foreach (Unit unit in UnitsInCircle(center, radius, true)) {
				// Every own unit in the circle is healed, buildings included.
				unit.unitLife.HealDamage(unit, cardStat.healPerTick);
			}
		}
	}

	public class BoulderCard : FieldSpell
	{
		private BoulderCardStat cardStat;
		/// <summary>
		/// Units already struck, so each enemy is hit at most once per roll.
		/// </summary>
		private readonly List<Unit> hit = new List<Unit>();

		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, BoulderCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			this.cardStat = cardStat;
			Place(position, cardStat.effectArea.shapeRadius, cardStat.rollDuration, 0);
		}

		protected override void Frame(long elapsedMilliseconds)
		{
			// rollVelocity * elapsed / 1000 is this frame's share of the per-second roll, applied
			// along Forward.
			center += Forward() * (cardStat.rollVelocity * elapsedMilliseconds / 1000);
			foreach (Unit unit in UnitsInCircle(center, radius, false, GameConstants.GroundFlag)) {
				if (!hit.Contains(unit)) {
					hit.Add(unit);
					unit.unitLife.TakeDamageAndKnockback(unit, cardStat.DamageAgainst(unit), Forward(), cardStat.knockbackVelocity, cardStat.knockbackDuration);
				}
			}
		}
	}

	/// <summary>
	/// Own units in the circle leave the field and their mana value goes back to the player;
	/// the castle and towers stay.
	/// </summary>
	public class UnsummonCard : Spell
	{
		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, RadiusSpellCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			foreach (Unit unit in UnitsInArea(cardStat, true)) {
				LifeStat lifeStat = unit.unitStatsModifier.unitStats.lifeStat;
				// The castle and towers are excluded by their life stat flags.
				if (!lifeStat.isCastle && !lifeStat.isTower) {
					// The mana refund comes before Unspawn.
					context.manaManager.AddMilliMana(playerIndex, lifeStat.milliManaValue);
					unit.Unspawn();
				}
			}
			Finish();
		}
	}

	public class PortalCard : Spell
	{
		public Vector2Fixed position;
		/// <summary>
		/// True from cast until RemovePortal is called.
		/// </summary>
		private bool open;

		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, PortalCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			this.position = position;
			context.unitFactory.AddSpawnPortal(this, playerIndex);
			open = true;
			ApplyActionAfterDuration.ScheduleAction(context, (int)cardStat.duration, () => {
				// A newer portal may have closed this one already.
				if (open) {
					context.unitFactory.RemoveSpawnPortal(playerIndex);
				}
			});
		}

		/// <summary>
		/// A unit stepping out of the portal takes its deploy time, as one cast on the field does.
		/// </summary>
		public void AddSpawnedUnit(Unit unit)
		{
			unit.SetEnteringPlayDelay();
		}

		public void RemovePortal()
		{
			open = false;
			// Closing the portal also ends its display.
			Finish();
		}
	}

	public class ProtectionCard : FieldSpell
	{
		public long currentRadius;
		private ProtectionCardStat cardStat;

		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ProtectionCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			this.cardStat = cardStat;
			currentRadius = cardStat.effectArea.shapeRadius;
			Place(position, currentRadius, cardStat.circleDuration, 0);
		}

		/// <summary>
		/// The circle shrinks to nothing over its duration; own units inside are protected.
		/// </summary>
		protected override void Frame(long elapsedMilliseconds)
		{
			// The radius shrinks in step with the remaining time. Example: radius 4000 with 2500
			// of 5000 ms left gives 2000.
			currentRadius = radius * remainingMilliseconds / cardStat.circleDuration;
			foreach (Unit unit in UnitsInCircle(center, currentRadius, true)) {
				// A unit that leaves the shrinking circle keeps its protection until
				// effectDuration runs out.
				Renew(unit, cardStat.effectDuration, () => new SpellProtectionEffect {
					damageTakenMultiplierDecrease = cardStat.damageTakenMultiplierDecrease,
					damageTakenByBuildingsMultiplierDecrease = cardStat.damageTakenByBuildingsMultiplierDecrease,
					damageTakenByTitansMultiplierDecrease = cardStat.damageTakenByTitansMultiplierDecrease,
					effectId = GameConstants.UnitEffectId.Protection
				});
			}
		}
	}

	/// <summary>
	/// Infects the enemy troops in the circle (UnitInfection); an infection may spread to
	/// troops near its unit, each troop caught once per cast. Lasts while any infection does.
	/// </summary>
	public class ContagionCard : Spell, ILockstepSimulant
	{
		public CardStat cardStats;
		public ISpellVisualizer visualization;
		/// <summary>
		/// Entries listed here are dropped after the update loop, not while it iterates.
		/// </summary>
		public List<UnitInfection> infectionsToRemove = new List<UnitInfection>();
		private readonly List<UnitInfection> infections = new List<UnitInfection>();
		/// <summary>
		/// Every troop this cast has ever infected, so none is infected twice.
		/// </summary>
		private readonly List<Unit> infected = new List<Unit>();

		public void Initialize(GameSimulationContext context, int playerIndex, Vector2Fixed position, ContagionCardStat cardStat)
		{
			Cast(context, playerIndex, cardStat, position);
			cardStats = cardStat;
			visualization = visualizer;
			context.lockstepSimulation.AddSimulant(this);
			// The first infections trigger at once. If none were found, the display ends
			// immediately.
			SpreadContagion(position, cardStat.effectArea.shapeRadius, true);
			if (infections.Count == 0) {
				Finish();
			}
		}

		public void SpreadContagion(Vector2Fixed position, long radius, bool shouldTriggerInitialTick)
		{
			foreach (Unit unit in UnitsInCircle(position, radius, false)) {
				if (IsTroop(unit) && unit.Alive && !infected.Contains(unit)) {
					// Marked before it starts, since a new infection may spread at once.
					infected.Add(unit);
					var infection = new UnitInfection();
					infections.Add(infection);
					infection.Initialize(context, unit, shouldTriggerInitialTick, this);
				}
			}
		}

		public bool SimulationActive { get { return infections.Count > 0; } }

		public void SimulationUpdate(long elapsedMilliseconds)
		{
			// The loop runs over a copy, since updates may spread the contagion and add infections
			// meanwhile.
			foreach (UnitInfection infection in infections.ToArray()) {
				infection.SimulationUpdate(elapsedMilliseconds);
			}
			foreach (UnitInfection infection in infectionsToRemove) {
				infections.Remove(infection);
			}
			infectionsToRemove.Clear();
			// With no infection left, the display ends and SimulationActive turns false.
			if (infections.Count == 0) {
				Finish();
			}
		}

		public ulong ContributeToHash(ulong hashValue)
		{
			// Only the number of live infections enters the hash.
			return FNVIncrementalHash.CalculateIncrementalHash(infections.Count, hashValue);
		}
	}
}
