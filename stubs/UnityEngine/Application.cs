// Stand-in for the Unity engine's UnityEngine.Application (the engine is not rebuilt here).
// persistentDataPath is the current working directory, so a run keeps its cache in the folder it runs in.
namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Unity gives a fixed folder for each application; this stub returns the current
        /// directory, read again on each call.
        /// </summary>
        public static string persistentDataPath => System.IO.Directory.GetCurrentDirectory();
    }
}
