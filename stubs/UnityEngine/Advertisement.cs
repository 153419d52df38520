// A plain stand-in of the Unity Ads service: it remembers Initialize, is ready after it, and
// counts and logs the ads that Show would display.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        /// <summary>Ads shown since EngineHost.Reset.</summary>
        public static int ShownCount;

        static bool s_initialized;

        public static void Initialize(string gameId, bool testMode) { s_initialized = true; }

        public static bool isReady() { return s_initialized; }

        public static void Show()
        {
            ShownCount++;
            Debug.Log("Advertisement shown (" + ShownCount + ")");
        }

        internal static void Reset()
        {
            ShownCount = 0;
            s_initialized = false;
        }
    }
}
