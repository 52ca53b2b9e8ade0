using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The soul a dying unit leaves, worth that unit's mana: it drifts to the unit gathering it for
	/// moveRemaining ms and loses mana on the way.
	/// </summary>
	public class ConsumableSoul
	{
		public long currentManaValue;
		public long moveRemaining;
		public Vector2Fixed startPosition;
	}

	/// <summary>
	/// A soul gatherer's stats (Special "SoulDrainRadius" or "HarbingerSpawnAndDie"), per level:
	/// the radius souls come from, how long they drift, the mana a soul loses each second on its
	/// way, and the mana that makes a harbinger spawn.
	/// </summary>
	public class SoulDrainStat : TitanStat
	{
		public readonly long soulDrainRadius;
		public readonly long soulMoveDuration;
		public readonly long soulManaDecayPerSecond;
		public readonly long manaValueForSpawn;

		public SoulDrainStat(UnitRule rule, UnitStats stats)
		{
			soulDrainRadius = rule.Stats["soulDrainRadius"][stats.level];
			soulMoveDuration = rule.Stats["soulMoveDuration"][stats.level];
			soulManaDecayPerSecond = rule.Stats["soulManaDecayPerSecond"][stats.level];
			if (rule.Stats.ContainsKey("manaValueForSpawn")) {
				manaValueForSpawn = rule.Stats["manaValueForSpawn"][stats.level];
			}
		}
	}

	/// <summary>
	/// The unit's own effect: every other unit that dies within soulDrainRadius of it leaves a soul
	/// that drifts to it (shown by the ConsumeSouls effect visualizer, told of each new soul with
	/// -1). A soul whose mana runs out on the way is lost.
	/// </summary>
	public class SoulDrainRadiusEffect : IUnitEffect
	{
		public SoulDrainStat stat;
		public readonly List<ConsumableSoul> activeSouls = new List<ConsumableSoul>();
		private readonly List<Unit> unitsInRange = new List<Unit>();
		private readonly OverlapCircle area = new OverlapCircle();
		private IUnitEffectVisualizer effectVisualizer;
		private bool visualizerCreated;

		public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			// Made on the first update, once the unit's own visualizer is there to hold it.
			if (!visualizerCreated && unit.gameSimulationContext.unitVisualizerFactory != null) {
				effectVisualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.ConsumeSouls, unit);
			}
			visualizerCreated = true;
			foreach (var soul in activeSouls.ToArray()) {
				soul.moveRemaining -= elapsedMilliseconds;
				if (soul.moveRemaining <= 0) {
					activeSouls.Remove(soul);
					SoulConsumed(unit, soul);
				} else if ((soul.currentManaValue -= stat.soulManaDecayPerSecond * elapsedMilliseconds / 1000) <= 0) {
					activeSouls.Remove(soul);
				}
			}
			if (!unit.Alive) {
				return true;
			}
			// Those in range last frame that have died since leave their souls.
			foreach (var other in unitsInRange) {
				long mana = other.unitStatsModifier.unitStats.lifeStat.milliManaValue;
				if (!other.Alive && mana > 0) {
					activeSouls.Add(new ConsumableSoul() { currentManaValue = mana, moveRemaining = stat.soulMoveDuration, startPosition = other.Position });
					if (effectVisualizer != null) {
						effectVisualizer.UpdateEffect(unit, -1);
					}
				}
			}
			unitsInRange.Clear();
			area.centerPoint = unit.Position;
			area.shapeRadius = stat.soulDrainRadius;
			foreach (var spatialObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(area, flags => true)) {
				Unit other = spatialObject as Unit;
				if (other != null && other != unit) {
					unitsInRange.Add(other);
				}
			}
			return true;
		}

		protected virtual void SoulConsumed(Unit unit, ConsumableSoul soul)
		{
		}

		public void EffectAdded(Unit unit)
		{
		}

		public void EffectRemoved(Unit unit)
		{
			if (effectVisualizer != null) {
				effectVisualizer.RemoveEffect();
			}
		}
	}

	/// <summary>
	/// A harbinger gathers souls as a soul drain does, adding the mana each brings; once it holds
	/// manaValueForSpawn it dies, and its spawn (on death) comes forth.
	/// </summary>
	public class HarbingerSpawnAndDieEffect : SoulDrainRadiusEffect
	{
		public long accumulatedManaValue;

		protected override void SoulConsumed(Unit unit, ConsumableSoul soul)
		{
			accumulatedManaValue += soul.currentManaValue;
			if (accumulatedManaValue >= stat.manaValueForSpawn) {
				unit.Die();
			}
		}
	}
}
