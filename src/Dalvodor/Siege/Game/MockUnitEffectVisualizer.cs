/*
 * Placeholder effect object that parents itself to the unit's visualizer, keeping its world
 * position, so it follows the unit. It destroys its GameObject on removal, and its updates and
 * ticks do nothing.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class MockUnitEffectVisualizer : MonoBehaviour, IUnitEffectVisualizer
	{	
		public void Init(Unit unit)
		{
			MonoBehaviour unitVis = unit.unitVisualizer as MonoBehaviour;
			if(null != unitVis)
			{
				transform.SetParent(unitVis.transform, true);
			}
		}
		
		public void UpdateEffect(Unit unit, long accumulatedMilliseconds)
		{
			
		}
		
		public void TickEffect() { }

		public void RemoveEffect()
		{
			// Unity's null check is true once this component is destroyed, so a second removal
			// does nothing.
			if(this != null)
			{
				Destroy(this.gameObject);
			}
		}
	}
}
