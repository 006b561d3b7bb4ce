// Stand-in of Unity (Random): not the real engine; only what src/ uses.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(0);

        static Random()
        {
            EngineLoop.OnReset += () => InitState(0);
        }

        // A float in [0, 1] (Unity includes 1).
        public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);

        // Seeds the generator (the stand-in starts from seed 0 and again on EngineLoop.Reset).
        public static void InitState(int seed) { rng = new System.Random(seed); }
    }
}
