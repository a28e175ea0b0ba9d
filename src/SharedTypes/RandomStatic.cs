using System;

namespace SharedTypes
{
    /// <summary>
    /// One random number generator shared by the whole program (drop chances, random music, random picks from a
    /// list), seeded once from the clock. The calls are serialized, so it can be used from any thread.
    /// </summary>
    public static class RandomStatic
    {
        private static readonly Random _random = new Random();
        private static readonly object _lock = new object();

        /// <summary>A number in [0, 1).</summary>
        public static double NextDouble()
        {
            lock (_lock)
            {
                return _random.NextDouble();
            }
        }

        /// <summary>A number in [0, maxValue).</summary>
        public static int Next(int maxValue)
        {
            lock (_lock)
            {
                return _random.Next(maxValue);
            }
        }

        /// <summary>A number in [minValue, maxValue).</summary>
        public static int Next(int minValue, int maxValue)
        {
            lock (_lock)
            {
                return _random.Next(minValue, maxValue);
            }
        }
    }
}
