// Stand-in for Unity's Application, Debug, Time, Screen, SystemInfo and QualitySettings, as in the Editor's play mode
// on a Linux desktop; the host sets the data folders, the screen size and the frame time.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxEditor = 16,
        WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, tvOS = 31
    }

    public enum NetworkReachability { ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static string s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "Player360", "persistent");
        internal static bool s_Focused = true;

        public static event LogCallback logMessageReceived;

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
        }

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static bool isEditor => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxEditor;
        /// <summary>
        /// A fixed string here; Unity returns the version set in the project's player settings.
        /// </summary>
        public static string version => "1.7";
        public static string installerName => "";
        /// <summary>
        /// Always the local network here; Unity reports the device's actual connection state.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool isFocused => s_Focused;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>
        /// Unity ignores Quit in the Editor's play mode, while this stub records a quit request
        /// instead.
        /// </summary>
        public static void Quit() => Engine.s_QuitRequested = true;

        /// <summary>
        /// Only logs the URL; Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL() " + url);

        public static bool CanStreamedLevelBeLoaded(string levelName) => Engine.s_SceneBuilders.ContainsKey(levelName);

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (Engine.IsMainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
            else Engine.RunOnMainThread(() => logMessageReceived?.Invoke(condition, stackTrace, type));
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            s_Focused = true;
            targetFrameRate = -1;
            runInBackground = false;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            QualitySettings.s_Level = QualitySettings.names.Length - 1;
        }
    }

    public static class Debug
    {
        static void Write(LogType type, string message, string stackTrace)
        {
            Console.WriteLine(type == LogType.Log ? message : type == LogType.Exception ? $"[{type}] {message}\n{stackTrace}" : $"[{type}] {message}");
            Application.RaiseLog(message, stackTrace, type);
        }

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", "");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", "");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", "");
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");
        /// <summary>
        /// The context object is ignored; Unity uses it to highlight that object in the Editor.
        /// </summary>
        public static void LogException(Exception exception, Object context) => LogException(exception);
        /// <summary>
        /// Empty body; Unity draws the ray as a line in the Scene view for the given duration.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static class Time
    {
        internal static float s_FixedAccumulator;
        internal static float s_LevelLoadTime;

        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        internal static float realtimeSinceStartup { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float timeSinceLevelLoad => time - s_LevelLoadTime;
        internal static int frameCount { get; private set; }
        internal const float fixedDeltaTime = 0.02f;

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = Math.Min(dt, 0.3333333f);
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
            time += deltaTime;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
        }

        internal static void Reset()
        {
            deltaTime = time = unscaledTime = realtimeSinceStartup = smoothDeltaTime = 0f;
            s_FixedAccumulator = s_LevelLoadTime = 0f;
            frameCount = 0;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed 1920 by 1080 here; Unity reports the current window or screen resolution.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static float dpi => 96f;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Linux Desktop";
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int graphicsMemorySize => 4096;
        public static int maxTextureSize => 16384;
        public static bool graphicsUVStartsAtTop => false;
    }

    public static class QualitySettings
    {
        internal static int s_Level = 5;
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int GetQualityLevel() => s_Level;
        /// <summary>
        /// applyExpensiveChanges is ignored; Unity uses it to decide whether costly changes such as
        /// anti-aliasing are applied.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_Level = Math.Max(0, Math.Min(index, names.Length - 1));
    }
}
