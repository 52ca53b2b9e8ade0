using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A spell's circle on the field: a copy of fieldEffectPrefab at the spell's origin, scaled to
	/// its radius (fieldEffectBaseRadius is the prefab's own radius). It stays while the field or
	/// any unit the spell touches still shows it; a field whose particles play once (an instant
	/// spell's) plays them out first.
	/// </summary>
	public class RadiusSpellVisualization : MonoBehaviour, ISpellVisualizer
	{
		public GameObject fieldEffectPrefab;
		public float fieldEffectBaseRadius = 1f;
		public float targetReticleRadius = 2f;

		public GameObject fieldEffect { get; protected set; }
		private readonly List<Unit> affectedUnits = new List<Unit>();
		private float fieldShownTime;
		private float fieldPlayedOutTime;

		public virtual void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
		{
			fieldEffect = Instantiate(fieldEffectPrefab, origin.ToVector3(), Quaternion.identity);
			fieldShownTime = Time.time;
			var radiusStats = cardStats as RadiusSpellCardStat;
			if (radiusStats != null) {
				fieldEffect.transform.localScale = Vector3.one * (radiusStats.effectArea.shapeRadius / 1000f / fieldEffectBaseRadius);
			}
		}

		public virtual void InitializeUnitEffect(Unit unit)
		{
			affectedUnits.Add(unit);
		}

		public virtual void RemoveFieldEffectNow()
		{
			if (fieldEffect != null) {
				var particles = fieldEffect.GetComponent<ParticleSystem>();
				if (particles != null && !particles.main.loop) {
					fieldPlayedOutTime = fieldShownTime + particles.main.duration;
				}
				Destroy(fieldEffect, Mathf.Max(0f, fieldPlayedOutTime - Time.time));
			}
			fieldEffect = null;
			DestroyIfNoEffectsRemain();
		}

		public virtual void RemoveUnitEffectNow(Unit unit)
		{
			affectedUnits.Remove(unit);
			DestroyIfNoEffectsRemain();
		}

		private void DestroyIfNoEffectsRemain()
		{
			if (fieldEffect == null && affectedUnits.Count == 0) {
				Destroy(gameObject, Mathf.Max(0f, fieldPlayedOutTime - Time.time));
			}
		}

		public float GetTargetReticleRadius()
		{
			return targetReticleRadius;
		}
	}

	/// <summary>
	/// A spell that enlarges a unit: its look grows by growFactor (per-mille more).
	/// </summary>
	public interface IGrowSpellVisualizer
	{
		void StartEnlargeVisualizer(int growFactor, Unit unit);
	}

	/// <summary>
	/// Gives each spell a copy, under the factory, of the visualization the scene sets for its
	/// card (spellVisualizers, by card id), bound to that spell; null for a card it sets none for.
	/// </summary>
	public class SpellVisualizerFactory : MonoBehaviour, ISpellVisualizerFactory
	{
		public GameObject[] spellVisualizers;

		public ISpellVisualizer CreateVisualizer(int cardId, Spell spell)
		{
			if (cardId >= spellVisualizers.Length || spellVisualizers[cardId] == null) {
				return null;
			}
			var visualizer = Instantiate(spellVisualizers[cardId], transform).GetComponent<ISpellVisualizer>();
			var protection = visualizer as ProtectionVisualization;
			if (protection != null) {
				protection.protectionCard = spell as ProtectionCard;
			}
			return visualizer;
		}
	}
}
