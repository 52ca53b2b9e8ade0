using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Lockstep.SpatialSystem
{
	/// <summary>
	/// Something with a place on the field. Flags: 1 player 0's side, 2 player 1's side, 4 ground,
	/// 8 air (see GameConstants).
	/// </summary>
	public interface ISpatialObject
	{
		Vector2Fixed SpatialPosition { get; }
		long SpatialRadius { get; }
		int SpatialFlags { get; }
	}

	/// <summary>
	/// A region the partition can be asked for overlapping objects.
	/// </summary>
	public abstract class SpatialShape
	{
		public abstract bool Overlaps(Vector2Fixed position, long radius);
	}

	public class OverlapCircle : SpatialShape
	{
		public long shapeRadius;
		public Vector2Fixed centerPoint;

		public override bool Overlaps(Vector2Fixed position, long radius)
		{
			long reach = shapeRadius + radius;
			return (position - centerPoint).SqrLength <= reach * reach;
		}
	}

	/// <summary>
	/// A sector: within range of the centre and between two angles (milli-degrees) either side of
	/// a heading.
	/// </summary>
	public class ConeSearch : SpatialShape
	{
		private Vector2Fixed center;
		private long range;
		private int rotation, minAngle, maxAngle;

		public void SetParameters(Vector2Fixed center, long range, int rotation, int minAngle, int maxAngle)
		{
			this.center = center;
			this.range = range;
			this.rotation = rotation;
			this.minAngle = minAngle;
			this.maxAngle = maxAngle;
		}

		public override bool Overlaps(Vector2Fixed position, long radius)
		{
			Vector2Fixed offset = position - center;
			long reach = range + radius;
			if (offset.SqrLength > reach * reach) {
				return false;
			}
			if (offset.SqrLength <= radius * radius) {
				return true;
			}
			// Angle from the heading, folded to -180000..180000.
			long angle = (Trig.Heading(offset.X, offset.Y) - rotation) % 360000;
			if (angle > 180000) angle -= 360000;
			if (angle < -180000) angle += 360000;
			return angle >= minAngle && angle <= maxAngle;
		}
	}

	/// <summary>
	/// Every spatial object of the battle in one list; queries walk it in insertion order, so equal
	/// distances resolve the same way on every machine.
	/// </summary>
	public class SpatialPartition
	{
		private readonly List<ISpatialObject> objects = new List<ISpatialObject>();

		public void Add(ISpatialObject spatialObject)
		{
			objects.Add(spatialObject);
		}

		public void Remove(ISpatialObject spatialObject)
		{
			objects.Remove(spatialObject);
		}

		/// <summary>
		/// Whether the object's flags pass and its edge is within radius of the centre.
		/// </summary>
		public static bool ValidObjectInRadius(Vector2Fixed center, long radius, ISpatialObject spatialObject, Predicate<int> flagCheck)
		{
			if (spatialObject == null || !flagCheck(spatialObject.SpatialFlags)) {
				return false;
			}
			long reach = radius + spatialObject.SpatialRadius;
			return (spatialObject.SpatialPosition - center).SqrLength <= reach * reach;
		}

		public IEnumerable<ISpatialObject> ListOverlappedObjects(SpatialShape shape, Predicate<int> flagCheck)
		{
			var result = new List<ISpatialObject>();
			foreach (var spatialObject in objects) {
				if (flagCheck(spatialObject.SpatialFlags) && shape.Overlaps(spatialObject.SpatialPosition, spatialObject.SpatialRadius)) {
					result.Add(spatialObject);
				}
			}
			return result;
		}

		public ISpatialObject GetNearestObjectInRadius(Vector2Fixed center, long radius, Predicate<int> flagCheck, long minimumRadius)
		{
			return GetNearestObjectInRadius(center, radius, flagCheck, minimumRadius, null);
		}

		/// <summary>
		/// The object whose edge is nearest the centre, within radius and no nearer than the
		/// minimum; objectCheck, when given, must also pass.
		/// </summary>
		public ISpatialObject GetNearestObjectInRadius(Vector2Fixed center, long radius, Predicate<int> flagCheck, long minimumRadius, Predicate<ISpatialObject> objectCheck)
		{
			ISpatialObject nearest = null;
			long nearestDistance = long.MaxValue;
			foreach (var spatialObject in objects) {
				if (!flagCheck(spatialObject.SpatialFlags)) {
					continue;
				}
				long distance = System.Math.Max(0, (spatialObject.SpatialPosition - center).Length - spatialObject.SpatialRadius);
				if (distance > radius || distance < minimumRadius || distance >= nearestDistance) {
					continue;
				}
				if (objectCheck != null && !objectCheck(spatialObject)) {
					continue;
				}
				nearest = spatialObject;
				nearestDistance = distance;
			}
			return nearest;
		}
	}
}
