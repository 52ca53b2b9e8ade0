/*
 * Shows a grow spell. InitializeFieldEffect spawns a field effect scaled to the spell radius and
 * plays its sound. StartEnlargeVisualizer scales the target unit's model up over secondsToEnlarge,
 * and RemoveUnitEffectNow scales it back. initialScale is recorded by the enlarge coroutine and
 * read by the shrink, so enlarging must start before removal. The object destroys itself once both
 * the field effect and affectedUnit are cleared, checked after each removal and whenever the
 * unit's visualizer is missing.
 */
using System.Collections;
using UnityEngine;

using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	public class GrowVisualization : MonoBehaviour, IGrowSpellVisualizer, ISpellVisualizer
	{
		public GameObject fieldEffectPrefab; //assigned in inspector
		public string fieldEffectAudio; //assigned in inspector
		public float secondsToEnlarge = 1.0f; //assigned in inspector
		public float targetReticleRadius = 2; // Set in Unity
		
		
		private GameObject fieldEffect = null;
		private Unit affectedUnit = null;
		Vector3 initialScale;
		
		public void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin)
		{
			RadiusSpellCardStat radiusSpellCardStats = cardStats as RadiusSpellCardStat;
			fieldEffect = Instantiate(fieldEffectPrefab, origin.ToVector3(), Quaternion.identity) as GameObject;
			// shapeRadius is in thousandths, so a radius of 2500 gives a uniform scale of 2.5.
			fieldEffect.transform.localScale = new Vector3(radiusSpellCardStats.effectArea.shapeRadius / 1000f, radiusSpellCardStats.effectArea.shapeRadius / 1000f, radiusSpellCardStats.effectArea.shapeRadius / 1000f);
			AudioManager.instance.PlayCardAudio(fieldEffectAudio);
		}
		
		public virtual void InitializeUnitEffect(Unit unit) {}
		
		public void RemoveFieldEffectNow()
		{
			if(fieldEffect != null)
			{
				Destroy(fieldEffect);
				fieldEffect = null;
			}
			// A set affectedUnit keeps the object alive after the field goes, so a running grow or
			// shrink can finish.
			DestroyIfNoEffectsRemain();
		}
		
		public virtual void RemoveUnitEffectNow(Unit unit)
		{
			// Shrinks back to the scale captured when enlarging began; affectedUnit is cleared
			// only when the shrink ends.
			StartCoroutine(ShrinkVisualizer(initialScale, unit));
		}
		
		public void DestroyIfNoEffectsRemain()
		{
			if(fieldEffect == null && affectedUnit == null)
			{
				Destroy(this.gameObject);
			}
		}
		
		//GrowSpellVisualizer
		public void StartEnlargeVisualizer(int growFactor, Unit unit)
		{
			affectedUnit = unit;
			// growFactor is extra size in thousandths: 500 becomes a multiplier of 1.5.
			StartCoroutine(EnlargeVisualizer(growFactor/1000.0f + 1.0f, unit));
		}
		
		IEnumerator EnlargeVisualizer(float growFactor, Unit unit)
		{
		
			IUnityUnitVisualizer unitVisualization = unit.unitVisualizer as IUnityUnitVisualizer;
			
			if(unitVisualization == null) 
			{
				affectedUnit = null;
				DestroyIfNoEffectsRemain();
				yield break;
			}
			
			float timePassed = 0;
			
			initialScale = unitVisualization.transform.localScale;
			while(timePassed < secondsToEnlarge)
			{
				// Linear ramp from 1 to growFactor: with 1.5 over 1 second, at 0.5 s the scale is
				// initialScale × 1.25.
				unitVisualization.transform.localScale = initialScale * ((growFactor-1.0f)*timePassed/secondsToEnlarge+1.0f);
				yield return null;
				// Rechecked after every frame so a unit that vanished mid-animation ends the
				// effect instead of being written to.
				if(unitVisualization == null) 
				{
					affectedUnit = null;
					DestroyIfNoEffectsRemain();
					yield break;
				}
				timePassed += Time.deltaTime;
			}
			
			// Sets the exact end scale, since the loop's last step stops short of the full factor.
			unitVisualization.transform.localScale = initialScale * growFactor;
		}
		
		IEnumerator ShrinkVisualizer(Vector3 growTarget, Unit unit)
		{
			IUnityUnitVisualizer unitVisualization = unit.unitVisualizer as IUnityUnitVisualizer;
			
			if(unitVisualization == null) 
			{
				affectedUnit = null;
				DestroyIfNoEffectsRemain();
				yield break;
			}
			
			if(unitVisualization != null)
			{
				float timePassed = 0;
				Vector3 growScale = unitVisualization.transform.localScale;
				while(timePassed < secondsToEnlarge)
				{
					// Lerps from the current scale, so a shrink started partway through enlarging
					// still ends at initialScale.
					unitVisualization.transform.localScale = Vector3.Lerp(growScale, growTarget, timePassed/secondsToEnlarge);
					yield return null;
					if(unitVisualization == null) 
					{
						affectedUnit = null;
						DestroyIfNoEffectsRemain();
						yield break;
					}
					timePassed += Time.deltaTime;
				}
				
				unitVisualization.transform.localScale = growTarget;
			}
			
			affectedUnit = null;
			DestroyIfNoEffectsRemain();
		}

		public float GetTargetReticleRadius()
		{
			return targetReticleRadius;
		}
	}
}
