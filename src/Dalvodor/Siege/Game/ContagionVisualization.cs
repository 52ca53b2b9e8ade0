/*
 * Radius-spell visualization that colors each affected unit's team renderer with meshColor once
 * the base effect is set up, and turns it white again just before the base removes the effect;
 * units lacking a Unity visualizer or renderer are skipped.
 */
using UnityEngine;

using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{	
	public class ContagionVisualization : RadiusSpellVisualization
	{
		public Color meshColor;
		
		public ContagionVisualization() : base() {}
		
		public override void InitializeUnitEffect(Unit unit)
		{
			base.InitializeUnitEffect(unit);
			
			IUnityUnitVisualizer unitVisualization = unit.unitVisualizer as IUnityUnitVisualizer;
			if(unitVisualization != null && unitVisualization.unitTeamRenderer != null)
			{
				unitVisualization.unitTeamRenderer.material.color = meshColor;
			}
		}
		
		public override void RemoveUnitEffectNow(Unit unit)
		{
			IUnityUnitVisualizer unitVisualization = unit.unitVisualizer as IUnityUnitVisualizer;
			if(unitVisualization != null && unitVisualization.unitTeamRenderer != null)
			{
				// White is written regardless of the renderer's color before the effect, so a
				// prior tint does not come back.
				unitVisualization.unitTeamRenderer.material.color = Color.white;
			}
			
			base.RemoveUnitEffectNow(unit);
		}
	}
}
