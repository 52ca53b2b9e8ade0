using Dalvodor.Lockstep.AvoidanceSystem;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Lockstep.Unit
{
	/// <summary>
	/// The moving body of a unit: where it is, where it faces, how fast it goes, and the steering
	/// and push-apart that move it. Positions in milli-units, rotation in milli-degrees (0 faces
	/// +Y), velocity in milli-units per second.
	/// </summary>
	public class GameUnit
	{
		public enum SeekBehaviors
		{
			None,
			SeekTarget,
			SeekPosition,
			Forced
		}

		public readonly int id;
		public Vector2Fixed Position;
		public Vector2Fixed lastSimulationPosition;
		public long Rotation;
		public long lastSimulationRotation;
		public long RadiusFixed;
		public Vector2Fixed Velocity;
		public SeekBehaviors seekBehavior;
		protected readonly AvoidanceAgentParameters avoidanceParameters;

		public GameUnit(AvoidanceAgentParameters avoidanceParameters, int id)
		{
			this.avoidanceParameters = avoidanceParameters;
			this.id = id;
		}

		/// <summary>
		/// Heads for the point at the given speed, halting once within arriveDistance of it.
		/// </summary>
		public void Steer(Vector2Fixed point, long speed, long arriveDistance)
		{
			Vector2Fixed offset = point - Position;
			Velocity = offset.Length <= arriveDistance ? Vector2Fixed.Zero : offset.Normalized * speed;
		}

		public void Integrate(long elapsedMilliseconds)
		{
			Position += Velocity * elapsedMilliseconds;
		}

		/// <summary>
		/// Moves out of an overlap with another body; share is the per-mille part of the overlap
		/// this unit gives way, limited to the push speed.
		/// </summary>
		public void PushApart(Vector2Fixed otherPosition, long otherRadius, long share, long elapsedMilliseconds, bool unlimited)
		{
			Vector2Fixed offset = Position - otherPosition;
			long distance = offset.Length;
			long overlap = RadiusFixed + otherRadius - distance;
			if (overlap <= 0 || share <= 0) {
				return;
			}
			// Bodies on the same spot part along X, even ids one way, odd ids the other.
			Vector2Fixed direction = distance == 0 ? new Vector2Fixed(id % 2 == 0 ? 1000 : -1000, 0) : offset.Normalized;
			long push = overlap * share / 1000;
			if (!unlimited) {
				push = System.Math.Min(push, avoidanceParameters.maximumPushSpeed * elapsedMilliseconds / 1000);
			}
			Position += direction * push;
		}
	}
}
