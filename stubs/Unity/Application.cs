// Stands in for UnityEngine.Application: the host sets the paths; Quit asks the wantsToQuit handlers
// first, as Unity does, then sends OnApplicationQuit; OpenURL prints the address.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static string dataPath { get; set; } = AppContext.BaseDirectory;
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jalvorix", "Studio");
        public static bool isPlaying => true;
        public static bool isEditor => false;
        static bool focused = true;
        /// <summary>Set by the host when the window gains or loses focus; behaviours get OnApplicationFocus.</summary>
        public static bool isFocused
        {
            get => focused;
            set { if (focused == value) return; focused = value; Component.Broadcast("OnApplicationFocus", value); }
        }
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Func<bool> wantsToQuit;
        /// <summary>True once a Quit went through; the host's loop stops then.</summary>
        public static bool HasQuit { get; private set; }

        internal static void Logged(string message, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(message, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(message, stackTrace, type);
        }

        public static void Quit()
        {
            if (wantsToQuit != null && !wantsToQuit.GetInvocationList().Cast<Func<bool>>().All(h => h())) return;
            HasQuit = true;
            Component.Broadcast("OnApplicationQuit");
        }

        /// <summary>No browser here: the address is printed for the person to open.</summary>
        public static void OpenURL(string url) => Console.WriteLine($"Open in a browser: {url}");
    }
}
