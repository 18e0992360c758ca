// Stands in for UnityEngine.Screen, Resolution, DisplayInfo and FullScreenMode: the window's size and
// mode, set by the host or by SetResolution.
namespace UnityEngine
{
    public enum FullScreenMode { FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution { public int width, height; }

    public struct DisplayInfo { public int width, height; }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        public static DisplayInfo mainWindowDisplayInfo => new DisplayInfo { width = width, height = height };

        /// <summary>
        /// Here the new size and mode take effect at once, while Unity applies SetResolution only
        /// when the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
        public static void SetResolution(int w, int h, bool full)
            => SetResolution(w, h, full ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }
}
