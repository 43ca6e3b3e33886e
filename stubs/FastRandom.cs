// Stand-in for SharpNeatLib.Maths (FastRandom, ImprovedNoise), written from its callers in Gfx.cs:
// FastRandom is a xorshift generator; ImprovedNoise is only constructed.
using System;

namespace SharpNeatLib.Maths
{
    public class FastRandom
    {
        private uint x, y = 842502087, z = 3579807591, w = 273326509;

        public FastRandom()
        {
            x = (uint)Environment.TickCount;
        }

        private uint NextUInt()
        {
            uint t = x ^ (x << 11);
            x = y; y = z; z = w;
            return w = w ^ (w >> 19) ^ t ^ (t >> 8);
        }

        /// <summary>
        /// A number from 0 up to, not including, upperBound.
        /// </summary>
        public int Next(int upperBound)
        {
            return (int)(NextUInt() % (uint)Math.Max(upperBound, 1));
        }

        public int Next(int lowerBound, int upperBound)
        {
            return lowerBound + Next(upperBound - lowerBound);
        }
    }

    public class ImprovedNoise
    {
    }
}
