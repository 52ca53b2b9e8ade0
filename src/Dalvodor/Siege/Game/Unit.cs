using System.Collections.Generic;
using Dalvodor.Lockstep.AvoidanceSystem;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A unit in battle: its body (GameUnit), its stats, and the components UnitBuilder chose for it.
	/// Each frame it runs its effects, then its movement, then its attack.
	/// </summary>
	public class Unit : GameUnit, ILockstepSimulant, ISpatialObject
	{
		public GameSimulationContext gameSimulationContext;
		public int playerIndex;
		public long spRadius;
		public bool Alive;
		public UnitStatsModifier unitStatsModifier;

		public IUnitAttack unitAttack;
		public IUnitDamage unitDamage;
		public IUnitLife unitLife;
		public IUnitMovement unitMovement;
		public IUnitVisualizer unitVisualizer;
		public IUnitFacing unitFacing;
		public IFindTarget unitTarget;
		public readonly List<IUnitDeath> unitDeaths = new List<IUnitDeath>();
		public int avoidancePriority;
		// In the air; a unit that lands or takes off changes it.
		public bool isFlying;

		// Effects a spell can take away, and the unit's own that stay.
		private readonly List<IUnitEffect> unitEffects = new List<IUnitEffect>();
		private readonly List<IUnitEffect> intrinsicEffects = new List<IUnitEffect>();
		private long enteringPlayRemaining;

		public Unit(AvoidanceAgentParameters avoidanceAgentParameters, int id) : base(avoidanceAgentParameters, id)
		{
		}

		public Vector2Fixed SpatialPosition { get { return Position; } }
		public long SpatialRadius { get { return spRadius; } }
		public int SpatialFlags {
			get {
				if (!Alive) {
					return 0;
				}
				return GameConstants.SideFlag(playerIndex)
					| (isFlying ? GameConstants.AirFlag : GameConstants.GroundFlag)
					| (enteringPlayRemaining > 0 ? GameConstants.UntargetableFlag : 0);
			}
		}

		public bool SimulationActive { get { return Alive; } }

		/// <summary>
		/// Runs once every component is built: starts them, gives the unit its visualizer and puts
		/// it into the simulation and onto the field.
		/// </summary>
		public void Initialize()
		{
			UnitStats stats = unitStatsModifier.unitStats;
			playerIndex = stats.playerIndex;
			spRadius = RadiusFixed = stats.spatialStat.unitRadius;
			isFlying = stats.lifeStat.isFlying;
			avoidancePriority = stats.lifeStat.isBuilding ? int.MaxValue : (stats.moveStat != null ? stats.moveStat.avoidancePriority : 0);
			Alive = true;
			if (gameSimulationContext.unitVisualizerFactory != null) {
				unitVisualizer = gameSimulationContext.unitVisualizerFactory.CreateVisualizer(stats.unitId, this, playerIndex);
			}
			unitLife.Initialize(this);
			if (unitTarget != null) unitTarget.Initialize(this);
			unitMovement.Initialize(this);
			if (unitDamage != null) unitDamage.Initialize(this);
			if (unitFacing != null) unitFacing.Initialize(this);
			if (unitAttack != null) unitAttack.Initialize(this);
			gameSimulationContext.lockstepSimulation.AddSimulant(this);
			gameSimulationContext.spatialPartition.Add(this);
		}

		/// <summary>
		/// A cast unit waits its deploy time, untargetable and idle, before it acts.
		/// </summary>
		public void SetEnteringPlayDelay()
		{
			enteringPlayRemaining = unitStatsModifier.unitStats.lifeStat.deployDuration;
		}

		public void SimulationUpdate(long elapsedMilliseconds)
		{
			lastSimulationPosition = Position;
			lastSimulationRotation = Rotation;
			UpdateEffects(elapsedMilliseconds);
			if (!Alive) {
				return;
			}
			if (enteringPlayRemaining > 0) {
				enteringPlayRemaining -= elapsedMilliseconds;
				return;
			}
			unitMovement.ApplyDesiredMovement(this);
			unitMovement.Move(this, elapsedMilliseconds);
			if (unitFacing != null) {
				unitFacing.DoFacing(this, elapsedMilliseconds, seekBehavior, Velocity);
			}
			if (unitAttack != null && Alive) {
				unitAttack.Attack(this, elapsedMilliseconds);
			}
		}

		public void AddEffect(IUnitEffect unitEffect)
		{
			unitEffects.Add(unitEffect);
			unitEffect.EffectAdded(this);
		}

		public void AddIntrinsicEffect(IUnitEffect unitEffect)
		{
			intrinsicEffects.Add(unitEffect);
			unitEffect.EffectAdded(this);
		}

		/// <summary>
		/// Takes away the listed effects a spell can remove; intrinsic ones stay.
		/// </summary>
		public void RemoveEffects(List<IUnitEffect> effects)
		{
			foreach (var unitEffect in effects) {
				if (unitEffects.Remove(unitEffect)) {
					unitEffect.EffectRemoved(this);
				}
			}
		}

		public T GetUnitEffect<T>()
		{
			List<T> effects = GetUnitEffects<T>();
			return effects.Count > 0 ? effects[0] : default(T);
		}

		public List<T> GetUnitEffects<T>()
		{
			var result = new List<T>();
			foreach (var unitEffect in unitEffects) {
				if (unitEffect is T) result.Add((T)unitEffect);
			}
			foreach (var unitEffect in intrinsicEffects) {
				if (unitEffect is T) result.Add((T)unitEffect);
			}
			return result;
		}

		private void UpdateEffects(long elapsedMilliseconds)
		{
			UpdateEffects(unitEffects, elapsedMilliseconds);
			UpdateEffects(intrinsicEffects, elapsedMilliseconds);
		}

		private void UpdateEffects(List<IUnitEffect> effects, long elapsedMilliseconds)
		{
			// A copy, since an effect may add or remove effects while it runs.
			foreach (var unitEffect in effects.ToArray()) {
				if (!Alive) {
					return;
				}
				if (effects.Contains(unitEffect) && !unitEffect.UpdateEffect(this, elapsedMilliseconds) && effects.Remove(unitEffect)) {
					unitEffect.EffectRemoved(this);
				}
			}
		}

		/// <summary>
		/// Outgoing damage scaled by the unit's damage multiplier (per-mille).
		/// </summary>
		public long AdjustDamageDealt(long damage)
		{
			return damage * unitLife.currentDamageMultiplier / 1000;
		}

		public int GetAvoidancePriority()
		{
			return avoidancePriority;
		}

		/// <summary>
		/// Leaves the field: effects end, death handlers (explosions, spawns) run, and the match is
		/// told (towers, castles, attackers of this unit).
		/// </summary>
		public void Die()
		{
			if (!Leave()) {
				return;
			}
			if (unitVisualizer != null) {
				unitVisualizer.HandleDeath();
			}
			foreach (var unitDeath in unitDeaths) {
				unitDeath.HandleDeath(this);
			}
			gameSimulationContext.UnitDied(this);
		}

		/// <summary>
		/// Leaves the field without dying (unsummoned, or a summon's time is up): no death handlers
		/// run; units aiming at it are told.
		/// </summary>
		public void Unspawn()
		{
			if (!Leave()) {
				return;
			}
			if (unitVisualizer != null) {
				unitVisualizer.HandleUnspawn();
			}
			gameSimulationContext.UnitDied(this);
		}

		private bool Leave()
		{
			if (!Alive) {
				return false;
			}
			Alive = false;
			Velocity = Vector2Fixed.Zero;
			gameSimulationContext.spatialPartition.Remove(this);
			var effects = new List<IUnitEffect>(unitEffects);
			effects.AddRange(intrinsicEffects);
			unitEffects.Clear();
			intrinsicEffects.Clear();
			foreach (var unitEffect in effects) {
				unitEffect.EffectRemoved(this);
			}
			return true;
		}

		public ulong ContributeToHash(ulong hashValue)
		{
			hashValue = FNVIncrementalHash.CalculateIncrementalHash(id, hashValue);
			hashValue = FNVIncrementalHash.CalculateIncrementalHash(Position.X, hashValue);
			hashValue = FNVIncrementalHash.CalculateIncrementalHash(Position.Y, hashValue);
			hashValue = FNVIncrementalHash.CalculateIncrementalHash(Rotation, hashValue);
			return FNVIncrementalHash.CalculateIncrementalHash(unitLife.currentLife, hashValue);
		}
	}
}
