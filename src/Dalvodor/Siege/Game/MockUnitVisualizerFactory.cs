/*
 * Instantiates mock unit and effect visualizers from inspector arrays, indexed by unit identifier
 * or effect id, places them at the unit's position and calls Init on each. Unit visualizers are
 * parented to this factory. Effect visualizers are created only for units that already have a
 * visualizer; otherwise null is returned.
 */
using UnityEngine;

using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Math;

using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	public class MockUnitVisualizerFactory : MonoBehaviour, IUnitVisualizerFactory
	{
		public MockUnitVisualizer[] mockVisualizers;
		public MockUnitEffectVisualizer[] mockEffectVisualizers;
	
		public IUnitVisualizer CreateVisualizer(int unitIdentifier, Unit unit, int playerIndex)
		{
			// playerIndex is unused here; Init reads the player from unit.
			MockUnitVisualizer visualizer = Instantiate(mockVisualizers[unitIdentifier], unit.Position.ToVector3(), Quaternion.identity, transform) as MockUnitVisualizer;
			visualizer.Init(unit);
			return visualizer;
		}
		
		public void LoadUnitResources(int unitIdentifier) { }

		public IUnitEffectVisualizer CreateEffectVisualizer(GameConstants.UnitEffectId effectIdentifier, Unit unit)
		{
			if(unit.unitVisualizer == null) { return null; }
			// The enum value is used as the array index, so mockEffectVisualizers must follow
			// UnitEffectId's order.
			MockUnitEffectVisualizer visualizer = Instantiate(mockEffectVisualizers[(int)effectIdentifier], unit.Position.ToVector3(), Quaternion.identity) as MockUnitEffectVisualizer;
			visualizer.Init(unit);
			return visualizer;
		}
	}
}
