using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Fights as a melee unit in the air or on the ground. Flying, once groundCooldownDuration has
	/// passed since it last took off, it lands (flightLandWindup, then flightLandDuration) when at
	/// least minTargetsForLanding enemy ground units are within groundUnitSearchRange; once landed
	/// it gives its damage buff to itself and the own units in that range the stat names. After
	/// at least groundMinDuration on the ground it takes off again (flightTakeOffWindup, then
	/// flightTakeOffDuration) once fewer enemies are near. It neither moves nor strikes while it
	/// lands or takes off.
	/// </summary>
	public class ValkyrieAttack : MeleeAttack
	{
		public enum FlightPhase { Flying, Landing, Ground, TakingOff }

		public FlightPhase flightPhase;
		private ValkyrieStat stat;
		private long phaseElapsed;
		private long landingCooldown;
		private readonly OverlapCircle area = new OverlapCircle();

		public override void Initialize(Unit unit)
		{
			stat = (ValkyrieStat)unit.unitStatsModifier.unitStats.titanStat;
			flightPhase = unit.isFlying ? FlightPhase.Flying : FlightPhase.Ground;
		}

		public override void Attack(Unit unit, long elapsedMilliseconds)
		{
			phaseElapsed += elapsedMilliseconds;
			landingCooldown -= elapsedMilliseconds;
			switch (flightPhase) {
				case FlightPhase.Flying:
					if (landingCooldown <= 0 && EnemiesNear(unit) >= stat.minTargetsForLanding) {
						BeginPhase(unit, FlightPhase.Landing);
						return;
					}
					break;
				case FlightPhase.Landing:
					unit.isFlying = phaseElapsed < stat.flightLandWindup;
					if (phaseElapsed >= stat.flightLandWindup + stat.flightLandDuration) {
						Buff(unit);
						flightPhase = FlightPhase.Ground;
						phaseElapsed = 0;
					}
					return;
				case FlightPhase.Ground:
					if (phaseElapsed >= stat.groundMinDuration && EnemiesNear(unit) < stat.minTargetsForLanding) {
						BeginPhase(unit, FlightPhase.TakingOff);
						return;
					}
					break;
				case FlightPhase.TakingOff:
					unit.isFlying = phaseElapsed >= stat.flightTakeOffWindup;
					if (phaseElapsed >= stat.flightTakeOffWindup + stat.flightTakeOffDuration) {
						flightPhase = FlightPhase.Flying;
						landingCooldown = stat.groundCooldownDuration;
					}
					return;
			}
			base.Attack(unit, elapsedMilliseconds);
		}

		private void BeginPhase(Unit unit, FlightPhase phase)
		{
			flightPhase = phase;
			phaseElapsed = 0;
			InterruptAttacks(unit);
			unit.unitMovement.Stop(unit);
		}

		private int EnemiesNear(Unit unit)
		{
			int searchFlags = GameConstants.SideFlag(1 - unit.playerIndex) | GameConstants.GroundFlag;
			area.centerPoint = unit.Position;
			area.shapeRadius = stat.groundUnitSearchRange;
			int count = 0;
			foreach (var spatialObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(area, flags => GameConstants.DoesTargetObjectMatchSearchFlags(flags, searchFlags))) {
				if (spatialObject is Unit) count++;
			}
			return count;
		}

		private void Buff(Unit unit)
		{
			int searchFlags = GameConstants.SideFlag(unit.playerIndex) | GameConstants.GroundFlag | GameConstants.AirFlag;
			area.centerPoint = unit.Position;
			area.shapeRadius = stat.groundUnitSearchRange;
			foreach (var spatialObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(area, flags => GameConstants.DoesTargetObjectMatchPhysicalSearchFlags(flags, searchFlags))) {
				Unit other = spatialObject as Unit;
				if (other == null || other.unitStatsModifier.lifeStat.isBuilding) {
					continue;
				}
				bool titan = other.unitStatsModifier.lifeStat.isTitan;
				bool buffed = other == unit ? stat.applyBuffToSelf
					: other.isFlying ? stat.applyBuffToFlying
					: titan ? stat.applyBuffToTitans : stat.applyBuffToTroops;
				if (buffed) {
					other.AddEffect(new BerserkUnitEffect() { damageMultiplierIncrease = titan ? stat.titanDamageMultiplierIncrease : stat.damageMultiplierIncrease, millisecondsTillEffectExpires = stat.damageMultiplierDuration });
				}
			}
		}
	}

	/// <summary>
	/// Throws its axe (attack 2, a projectile) whenever the axe is in hand and weaponCooldownDuration
	/// has passed since the last throw, else stabs with its knife (attack 0). A thrown axe grows
	/// back after weaponRegenDuration and then takes weaponAppearDuration to come to hand (attack
	/// 3, as TitanKillerUnitVisualizer shows it).
	/// </summary>
	public class TitanKillerAttack : MeleeAttack
	{
		public bool hasAxe = true;
		private TitanKillerStat stat;
		private int attackIndex;
		private long cooldownRemaining;
		private long axeReturnRemaining;

		public override void Initialize(Unit unit)
		{
			stat = (TitanKillerStat)unit.unitStatsModifier.unitStats.titanStat;
		}

		public override void Attack(Unit unit, long elapsedMilliseconds)
		{
			cooldownRemaining -= elapsedMilliseconds;
			if (!hasAxe) {
				long before = axeReturnRemaining;
				axeReturnRemaining -= elapsedMilliseconds;
				var visualizer = AttackVisualizer(unit);
				if (visualizer != null && before > stat.weaponAppearDuration && axeReturnRemaining <= stat.weaponAppearDuration) {
					visualizer.AttackStarted(3, null);
				}
				if (axeReturnRemaining <= 0) {
					hasAxe = true;
					if (visualizer != null) visualizer.AttackHitTarget(3, null);
				}
			}
			base.Attack(unit, elapsedMilliseconds);
		}

		protected override void AttackStarted(Unit unit)
		{
			attackIndex = hasAxe && cooldownRemaining <= 0 ? 2 : 0;
			var visualizer = AttackVisualizer(unit);
			if (visualizer != null) visualizer.AttackStarted(attackIndex, VisualizerOf(currentTarget));
		}

		protected override void AttackLaunched(Unit unit)
		{
			if (attackIndex != 2) {
				base.AttackLaunched(unit);
				return;
			}
			unit.gameSimulationContext.projectileFactory.SpawnProjectile(2, unit, currentTarget, unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);
			hasAxe = false;
			axeReturnRemaining = stat.weaponRegenDuration + stat.weaponAppearDuration;
			cooldownRemaining = stat.weaponCooldownDuration;
			var visualizer = AttackVisualizer(unit);
			if (visualizer != null) visualizer.AttackHitTarget(2, VisualizerOf(currentTarget));
		}

		protected override void AttackInterrupted(Unit unit)
		{
			var visualizer = AttackVisualizer(unit);
			if (visualizer != null) visualizer.AttackInterrupted(attackIndex);
		}
	}

	/// <summary>
	/// A melee unit that, on its way to a target, turns off in a random direction for a moment
	/// (as a blocked unit steps aside) with chanceForRandDirection (per-mille) at each approach
	/// check.
	/// </summary>
	public class TentacleAttack : MeleeAttack
	{
		private TentacleStat stat;
		private long checkElapsed;

		public override void Initialize(Unit unit)
		{
			stat = (TentacleStat)unit.unitStatsModifier.unitStats.titanStat;
		}

		public override void Attack(Unit unit, long elapsedMilliseconds)
		{
			if (currentAttackPhase == AttackPhase.ApproachingTarget && !repositioning && (checkElapsed += elapsedMilliseconds) >= GameConstants.ApproachCheckMilliseconds) {
				checkElapsed = 0;
				var random = unit.gameSimulationContext.randomSystem;
				if (random.genrand_intToN(1000) < stat.chanceForRandDirection) {
					int heading = random.genrand_intToN(360);
					repositioning = true;
					currentApproachElapsedMilliseconds = 0;
					unit.unitMovement.ApproachPosition(unit, unit.Position + new Vector2Fixed(Trig.Sin(heading), Trig.Cos(heading)) * (unit.RadiusFixed * 3));
				}
			}
			base.Attack(unit, elapsedMilliseconds);
		}
	}
}
