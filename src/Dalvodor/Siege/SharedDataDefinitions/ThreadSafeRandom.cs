using System;
using System.Threading;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// System.Random is not safe to share between threads, so each thread gets its own, seeded
    /// from one shared generator so threads starting together don't draw the same numbers.
    /// </summary>
    public static class ThreadSafeRandom
    {
        private static readonly Random seeds = new Random();
        private static readonly ThreadLocal<Random> random = new ThreadLocal<Random>(() =>
        {
            lock (seeds)
            {
                return new Random(seeds.Next());
            }
        });

        public static Random GetRandom()
        {
            return random.Value;
        }
    }
}
