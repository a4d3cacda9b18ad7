// Stand-in for Unity's Mathf and Random (UnityEngine): float helpers and one seedable random source.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        public static void InitState(int seed) { rng = new System.Random(seed); }
        // Integer range: max is exclusive; gives min when max <= min.
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        // Float range: both ends inclusive.
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    }
}
