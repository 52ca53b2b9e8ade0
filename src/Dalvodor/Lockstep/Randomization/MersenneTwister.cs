namespace Dalvodor.Lockstep.Randomization
{
	/// <summary>
	/// MT19937, seeded from the game seed, so every peer draws the same numbers in the same order.
	/// </summary>
	public class MersenneTwister
	{
		const int N = 624, M = 397;
		const uint MatrixA = 0x9908b0dfU, UpperMask = 0x80000000U, LowerMask = 0x7fffffffU;

		private readonly uint[] mt = new uint[N];
		private int mti;

		public MersenneTwister(uint seed)
		{
			mt[0] = seed;
			for (mti = 1; mti < N; mti++) {
				mt[mti] = 1812433253U * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
			}
		}

		public uint genrand_int32()
		{
			uint y;
			if (mti >= N) {
				int kk;
				for (kk = 0; kk < N - M; kk++) {
					y = (mt[kk] & UpperMask) | (mt[kk + 1] & LowerMask);
					mt[kk] = mt[kk + M] ^ (y >> 1) ^ ((y & 1) * MatrixA);
				}
				for (; kk < N - 1; kk++) {
					y = (mt[kk] & UpperMask) | (mt[kk + 1] & LowerMask);
					mt[kk] = mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1) * MatrixA);
				}
				y = (mt[N - 1] & UpperMask) | (mt[0] & LowerMask);
				mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1) * MatrixA);
				mti = 0;
			}
			y = mt[mti++];
			y ^= y >> 11;
			y ^= (y << 7) & 0x9d2c5680U;
			y ^= (y << 15) & 0xefc60000U;
			y ^= y >> 18;
			return y;
		}

		/// <summary>
		/// A value from 0 to n - 1; n of 0 or less gives 0.
		/// </summary>
		public int genrand_intToN(int n)
		{
			if (n <= 0) {
				return 0;
			}
			return (int)(((ulong)genrand_int32() * (ulong)n) >> 32);
		}
	}
}
