// Stand-in for Unity's Application (UnityEngine): a desktop player; levels load through the builders the host registered with EngineLoop.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
    }

    public enum ThreadPriority
    {
        Low = 0, BelowNormal = 1, Normal = 2, High = 4
    }

    public enum UserAuthorization
    {
        WebCam = 1, Microphone = 2
    }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static class Application
    {
        static string persistentPath;

        public static event LogCallback logMessageReceived;

        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Always false here, while Unity reports true when the game runs inside the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        /// <summary>
        /// A fixed value here, while Unity reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        public static string unityVersion { get { return "4.6.0f1"; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        /// <summary>The last URL the game asked to open (no browser here).</summary>
        public static string lastOpenedURL { get; private set; }

        /// <summary>
        /// Unity derives this folder from the company and product names, but here it comes from the
        /// PERSISTENT_DATA_PATH setting or a fixed folder under the temp directory.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                {
                    // A second program on this machine keeps its player's data apart with the setting PERSISTENT_DATA_PATH.
                    persistentPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "GamePlayerData");
                }
                Directory.CreateDirectory(persistentPath);
                return persistentPath;
            }
            set { persistentPath = value; }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(dataPath, "StreamingAssets"); }
        }

        public static string loadedLevelName
        {
            get { return EngineLoop.loadedScene; }
        }

        public static int loadedLevel
        {
            get { return EngineLoop.SceneIndex(EngineLoop.loadedScene); }
        }

        public static void LoadLevel(string name)
        {
            EngineLoop.RequestScene(name, false, null);
        }

        public static void LoadLevel(int index)
        {
            LoadLevel(EngineLoop.SceneName(index));
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            EngineLoop.RequestScene(name, false, op);
            return op;
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            EngineLoop.RequestScene(name, true, op);
            return op;
        }

        public static void Quit()
        {
            EngineLoop.quitRequested = true;
        }

        public static void OpenURL(string url)
        {
            // Unity hands the URL to the system browser, but here it is only recorded and logged.
            lastOpenedURL = url;
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void CaptureScreenshot(string filename)
        {
            CaptureScreenshot(filename, 1);
        }

        public static void CaptureScreenshot(string filename, int superSize)
        {
            int factor = Math.Max(1, superSize);
            // Writes a new blank texture of the screen's size, not the rendered frame that Unity
            // captures.
            Texture2D tex = new Texture2D(Screen.width * factor, Screen.height * factor);
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
            File.WriteAllBytes(path, tex.EncodeToPNG());
        }

        // The one microphone is authorised (the desktop player asks nothing); no webcam is present.
        public static bool HasUserAuthorization(UserAuthorization mode)
        {
            return mode == UserAuthorization.Microphone;
        }

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
