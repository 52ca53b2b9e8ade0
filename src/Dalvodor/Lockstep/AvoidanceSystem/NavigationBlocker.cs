using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Lockstep.AvoidanceSystem
{
	/// <summary>
	/// How strongly moving units push each other apart.
	/// </summary>
	public class AvoidanceAgentParameters
	{
		// Fastest a unit is pushed aside, milli-units per second, so crowds spread over a few frames.
		public long maximumPushSpeed = 20000;
	}

	/// <summary>
	/// A round obstacle ground units cannot enter (a wall piece).
	/// </summary>
	public class NavigationBlocker : ISpatialObject
	{
		public Vector2Fixed position;
		public long radius;
		public int flags;

		public Vector2Fixed SpatialPosition { get { return position; } }
		public long SpatialRadius { get { return radius; } }
		public int SpatialFlags { get { return flags; } }
	}
}
