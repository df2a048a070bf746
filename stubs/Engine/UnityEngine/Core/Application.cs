/* Part of the Unity engine stand-in: Application, Screen and SystemInfo hold plain values that the
 * host may set; the data folders come from environment variables (see EngineLoop notes). */
using System;
using System.IO;

namespace UnityEngine {
    public static class Application {
        static string streaming, persistent;

        /// <summary>
        /// These have setters so the host can choose values, while isEditor, isPlaying, version and
        /// platform are read-only in Unity.
        /// </summary>
        public static bool isEditor { get; set; } = false;
        public static bool isPlaying { get; set; } = true;
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Game";
        public static string identifier { get; set; } = "com.game.app";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static ApplicationInstallMode installMode { get; set; } = ApplicationInstallMode.Store;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>GAME_STREAMING_ASSETS, else the src/StreamingAssets folder of the repository.</summary>
        public static string streamingAssetsPath {
            get {
                if (streaming != null) return streaming;
                var env = Environment.GetEnvironmentVariable("GAME_STREAMING_ASSETS");
                if (!string.IsNullOrEmpty(env)) return streaming = env;
                foreach (var start in new[] { AppContext.BaseDirectory, Environment.CurrentDirectory })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (Directory.Exists(Path.Combine(d.FullName, "src", "StreamingAssets")) || File.Exists(Path.Combine(d.FullName, "Game.sln")))
                            return streaming = Path.Combine(d.FullName, "src", "StreamingAssets");
                return streaming = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            }
            set => streaming = value;
        }

        /// <summary>GAME_DATA_DIR, else a "game-data" folder in the temp folder.</summary>
        public static string persistentDataPath {
            get {
                if (persistent != null) return persistent;
                var env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                return persistent = !string.IsNullOrEmpty(env) ? env : Path.Combine(Path.GetTempPath(), "game-data");
            }
            set => persistent = value;
        }

        /// <summary>
        /// This only logs the URL, while Unity opens it in the device's browser or handling app.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        /// <summary>Sends OnApplicationQuit to the behaviours and sets EngineLoop.QuitRequested.</summary>
        public static void Quit() {
            foreach (var g in EngineLoop.objects.ToArray())
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour b && !b.destroyed) EngineLoop.Call(b, "OnApplicationQuit");
            PlayerPrefs.Save();
            EngineLoop.QuitRequested = true;
        }
    }

    /// <summary>
    /// Width, height and dpi are settable fixed values here, while Unity's are read-only and come
    /// from the device.
    /// </summary>
    public static class Screen {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 420f;
    }

    public static class SystemInfo {
        public static string deviceUniqueIdentifier { get; set; } = "00000000-stand-in-device";
    }
}
