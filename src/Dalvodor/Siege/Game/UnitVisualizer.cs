using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A unit's look: follows its simulated position and rotation and hears what happens to it.
	/// Unit kinds with their own look derive from it.
	/// </summary>
	public class UnitVisualizer : MonoBehaviour, IUnitVisualizer, IUnitAttackVisualizer, IUnitMovementVisualizer, IUnityUnitVisualizer
	{
		public Unit unit;
		protected readonly List<UnitEffectVisualizer> effectVisualizers = new List<UnitEffectVisualizer>();

		public Transform effectParentTransform { get { return transform; } }
		public Transform shakeTransform { get { return transform; } }
		public Renderer unitTeamRenderer { get { return GetComponentInChildren<Renderer>(); } }
		public float unitRadius { get { return unit.RadiusFixed / 1000f; } }
		public float unitMilliManaCost { get { return unit.unitStatsModifier.unitStats.lifeStat.milliManaValue; } }
		public bool isTitan { get { return unit.unitStatsModifier.lifeStat.isTitan; } }

		public virtual void Init(Unit unit)
		{
			this.unit = unit;
			PlaceAtUnit();
		}

		protected virtual void Update()
		{
			if (unit != null && unit.Alive) {
				PlaceAtUnit();
			}
		}

		private void PlaceAtUnit()
		{
			transform.position = unit.Position.ToVector3();
			transform.rotation = Quaternion.Euler(0f, unit.Rotation / 1000f, 0f);
		}

		public virtual void HandleDeath()
		{
			Destroy(gameObject);
		}

		public virtual void HandleUnspawn()
		{
			Destroy(gameObject);
		}

		public virtual void HandleDamage() { }
		public virtual void HandleHealthChange() { }
		public virtual void HandleForcedMovement(long duration) { }
		public virtual void HandleAttackSpeedChange(long multiplier) { }
		public virtual void PlayCelebration(bool winner) { }
		public virtual void SetAnimationMode(int mode) { }
		public virtual void AttackStarted(int attackIndex, IUnitVisualizer otherUnit) { }
		public virtual void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit) { }
		public virtual void AttackKilledEnemy(IUnitVisualizer otherUnit) { }
		public virtual void AttackInterrupted(int attackIndex) { }
		public virtual void AnimateIdle() { }
		public virtual void AnimateRun() { }
		public virtual void ApplyVisualizerKnockback(Vector2Fixed direction, int knockbackDuration, int knockbackSpeed) { }

		public void OnEffectVisualizerAdded(UnitEffectVisualizer visualizer)
		{
			effectVisualizers.Add(visualizer);
		}

		public void OnEffectVisualizerRemoved(UnitEffectVisualizer visualizer)
		{
			effectVisualizers.Remove(visualizer);
		}

		public virtual void HideUnit()
		{
			gameObject.SetActive(false);
		}

		public virtual void UnhideUnit()
		{
			gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The look of an effect on a unit, held under the unit's visualizer while the effect lasts.
	/// </summary>
	public class UnitEffectVisualizer : MonoBehaviour, IUnitEffectVisualizer
	{
		protected IUnityUnitVisualizer owner;

		public virtual void Init(Unit unit)
		{
			owner = unit.unitVisualizer as IUnityUnitVisualizer;
			if (owner != null) {
				transform.SetParent(owner.effectParentTransform);
				owner.OnEffectVisualizerAdded(this);
			}
		}

		public virtual void RemoveEffect()
		{
			if (owner != null) {
				owner.OnEffectVisualizerRemoved(this);
			}
			Destroy(gameObject);
		}

		public virtual void UpdateEffect(Unit unit, long accumulatedMilliseconds) { }
		public virtual void TickEffect() { }
	}

	/// <summary>
	/// Gives each unit the game's own visualizer, on a new object under the factory.
	/// </summary>
	public class UnitVisualizerFactory : MonoBehaviour, IUnitVisualizerFactory
	{
		public Color[] damageColor;
		public Color[] deathColor;

		public virtual IUnitVisualizer CreateVisualizer(int unitIdentifier, Unit unit, int playerIndex)
		{
			var visualizerObject = new GameObject("Unit " + unitIdentifier);
			visualizerObject.transform.SetParent(transform);
			var visualizer = visualizerObject.AddComponent<UnitVisualizer>();
			visualizer.Init(unit);
			return visualizer;
		}

		public virtual IUnitEffectVisualizer CreateEffectVisualizer(GameConstants.UnitEffectId effectIdentifier, Unit unit)
		{
			var visualizer = new GameObject(effectIdentifier.ToString()).AddComponent<UnitEffectVisualizer>();
			visualizer.Init(unit);
			return visualizer;
		}

		public virtual void LoadUnitResources(int unitIdentifier)
		{
		}
	}

	/// <summary>
	/// Loads each unit's prefab from Resources ("Units/&lt;id&gt;") before the battle and makes the
	/// unit's visualizer from it; a unit without one gets the plain visualizer.
	/// </summary>
	public class ResourceLoadingUnitVisualizerFactory : UnitVisualizerFactory
	{
		private readonly Dictionary<int, GameObject> prefabs = new Dictionary<int, GameObject>();

		public override void LoadUnitResources(int unitIdentifier)
		{
			if (!prefabs.ContainsKey(unitIdentifier)) {
				prefabs[unitIdentifier] = Resources.Load<GameObject>("Units/" + unitIdentifier);
			}
		}

		public override IUnitVisualizer CreateVisualizer(int unitIdentifier, Unit unit, int playerIndex)
		{
			GameObject prefab;
			if (!prefabs.TryGetValue(unitIdentifier, out prefab) || prefab == null) {
				return base.CreateVisualizer(unitIdentifier, unit, playerIndex);
			}
			var visualizer = Instantiate(prefab, transform).GetComponent<UnitVisualizer>();
			visualizer.Init(unit);
			return visualizer;
		}
	}
}
