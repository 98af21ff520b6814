// Stand-in for UnityEngine's Application: always playing; isEditor, loadedLevelName and
// persistentDataPath are set by the host through EngineLoop.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        internal static readonly string defaultDataPath = Path.Combine(Path.GetTempPath(), "Clock");

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get; internal set; }
        public static string loadedLevelName { get; internal set; } = "";
        public static string persistentDataPath { get; internal set; } = defaultDataPath;
    }
}
