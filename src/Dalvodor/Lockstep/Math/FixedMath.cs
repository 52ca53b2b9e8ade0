namespace Dalvodor.Lockstep.Math
{
	/// <summary>
	/// A point or direction in milli-units (1000 = one world unit). Integer only, so every machine
	/// computes the same battle. Multiplying by a long is a fixed-point product (divided by 1000), so a
	/// Normalized vector (length 1000) times a distance gives a displacement of that distance.
	/// </summary>
	public struct Vector2Fixed
	{
		public long X;
		public long Y;

		public static readonly Vector2Fixed Zero = new Vector2Fixed(0, 0);

		public Vector2Fixed(long x, long y)
		{
			X = x;
			Y = y;
		}

		public long SqrLength { get { return X * X + Y * Y; } }

		public long Length { get { return FixedMath.Sqrt(SqrLength); } }

		/// <summary>
		/// Length 1000 in the same direction; zero stays zero.
		/// </summary>
		public Vector2Fixed Normalized {
			get {
				long length = Length;
				return length == 0 ? Zero : new Vector2Fixed(X * 1000 / length, Y * 1000 / length);
			}
		}

		public static Vector2Fixed operator +(Vector2Fixed a, Vector2Fixed b) { return new Vector2Fixed(a.X + b.X, a.Y + b.Y); }
		public static Vector2Fixed operator -(Vector2Fixed a, Vector2Fixed b) { return new Vector2Fixed(a.X - b.X, a.Y - b.Y); }
		public static Vector2Fixed operator -(Vector2Fixed a) { return new Vector2Fixed(-a.X, -a.Y); }
		public static Vector2Fixed operator *(Vector2Fixed a, long scale) { return new Vector2Fixed(a.X * scale / 1000, a.Y * scale / 1000); }
		public static bool operator ==(Vector2Fixed a, Vector2Fixed b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(Vector2Fixed a, Vector2Fixed b) { return !(a == b); }

		public override bool Equals(object obj) { return obj is Vector2Fixed && (Vector2Fixed)obj == this; }
		public override int GetHashCode() { return (X * 31 + Y).GetHashCode(); }
		public override string ToString() { return "(" + X + ", " + Y + ")"; }

		/// <summary>
		/// World position for the renderer: the field's Y is Unity's z.
		/// </summary>
		public UnityEngine.Vector3 ToVector3()
		{
			return new UnityEngine.Vector3(X / 1000f, 0f, Y / 1000f);
		}
	}

	public static class FixedMath
	{
		public static long Sqrt(long value)
		{
			if (value <= 0) {
				return 0;
			}
			// Integer Newton steps from above, exact and the same on every machine.
			ulong n = (ulong)value;
			ulong x = n, y = (x + 1) / 2;
			while (y < x) {
				x = y;
				y = (x + n / x) / 2;
			}
			return (long)x;
		}
	}

	/// <summary>
	/// Sine and cosine of whole degrees scaled by 1000, from a fixed table. Headings follow the
	/// field: 0 faces +Y and 90 degrees faces +X.
	/// </summary>
	public static class Trig
	{
		static readonly int[] sinTable = {
			0, 17, 35, 52, 70, 87, 105, 122, 139, 156, 174, 191, 208, 225, 242, 259, 276, 292, 309, 326, 342, 358, 375, 391, 407, 423, 438, 454, 469, 485, 500,
			515, 530, 545, 559, 574, 588, 602, 616, 629, 643, 656, 669, 682, 695, 707, 719, 731, 743, 755, 766, 777, 788, 799, 809, 819, 829, 839, 848, 857, 866,
			875, 883, 891, 899, 906, 914, 921, 927, 934, 940, 946, 951, 956, 961, 966, 970, 974, 978, 982, 985, 988, 990, 993, 995, 996, 998, 999, 999, 1000, 1000
		};

		public static long Sin(int degrees)
		{
			degrees %= 360;
			if (degrees < 0) {
				degrees += 360;
			}
			if (degrees <= 90) return sinTable[degrees];
			if (degrees <= 180) return sinTable[180 - degrees];
			if (degrees <= 270) return -sinTable[degrees - 180];
			return -sinTable[360 - degrees];
		}

		public static long Cos(int degrees)
		{
			return Sin(degrees + 90);
		}

		/// <summary>
		/// Heading of (x, y) in milli-degrees, 0 to 359999, 0 along +Y, 90000 along +X.
		/// </summary>
		public static long Heading(long x, long y)
		{
			if (x == 0 && y == 0) {
				return 0;
			}
			long ax = System.Math.Abs(x), ay = System.Math.Abs(y);
			// Angle from the nearer axis in the first octant, found in the sine table.
			long small = System.Math.Min(ax, ay), large = System.Math.Max(ax, ay);
			long octant = SmallAngle(small, large);
			long fromY = ax <= ay ? octant : 90000 - octant;
			if (y < 0) {
				fromY = 180000 - fromY;
			}
			if (x < 0) {
				fromY = 360000 - fromY;
			}
			return fromY % 360000;
		}

		static long SmallAngle(long small, long large)
		{
			// tan(d) = sin(d)/cos(d); the angle is interpolated within the whole degree it falls in.
			long ratio = small * 1000000 / large;
			long previous = 0;
			for (int d = 1; d <= 45; d++) {
				long tan = sinTable[d] * 1000000L / sinTable[90 - d];
				if (tan >= ratio) {
					return (d - 1) * 1000 + (ratio - previous) * 1000 / System.Math.Max(1, tan - previous);
				}
				previous = tan;
			}
			return 45000;
		}
	}

	/// <summary>
	/// One step of the 64-bit FNV-1a hash.
	/// </summary>
	public static class FNVIncrementalHash
	{
		public const ulong OffsetBasis = 14695981039346656037UL;
		const ulong Prime = 1099511628211UL;

		public static ulong CalculateIncrementalHash(byte value, ulong hash)
		{
			return (hash ^ value) * Prime;
		}

		public static ulong CalculateIncrementalHash(long value, ulong hash)
		{
			for (int i = 0; i < 8; i++) {
				hash = CalculateIncrementalHash((byte)(value >> (i * 8)), hash);
			}
			return hash;
		}
	}
}
