// Stands in for the small UnityEngine statics: Random, SystemInfo, GUIUtility (the clipboard), LayerMask
// (the project's layer names), ScriptableObject, TextAsset and Resources (files under
// <dataPath>/Resources), and UnityEngine.CrashReportHandler (metadata kept for the crash report).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);
        public static Color ColorHSV(float hueMin, float hueMax, float satMin, float satMax, float valMin, float valMax)
        {
            float Pick(float a, float b) => a + (float)random.NextDouble() * (b - a);
            float h = Pick(hueMin, hueMax) * 6, s = Pick(satMin, satMax), v = Pick(valMin, valMax);
            int i = (int)Math.Floor(h) % 6;
            float f = h - (float)Math.Floor(h), p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            return i switch { 0 => new Color(v, t, p), 1 => new Color(q, v, p), 2 => new Color(p, v, t), 3 => new Color(p, q, v), 4 => new Color(t, p, v), _ => new Color(v, p, q) };
        }
    }

    public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }

    public static class SystemInfo
    {
        /// <summary>
        /// Gives the .NET OS version string, whose wording differs from the text Unity's
        /// operatingSystem returns.
        /// </summary>
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static OperatingSystemFamily operatingSystemFamily => OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows
            : OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX : OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;
    }

    public static class GUIUtility
    {
        /// <summary>The clipboard, kept in the process.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public struct LayerMask
    {
        /// <summary>The layers of the project's tag manager, by index; the host may add more.</summary>
        public static readonly List<string> Layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string layerName) => Layers.IndexOf(layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < Layers.Count ? Layers[layer] : "";
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object, while Unity's CreateInstance also runs the new object's
        /// Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>Loads <c>&lt;dataPath&gt;/Resources/&lt;path&gt;.*</c> as a TextAsset or a Sprite; null if there is none.</summary>
        public static T Load<T>(string path) where T : Object
        {
            var dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null) return null;
            var bytes = File.ReadAllBytes(file);
            if (typeof(T) == typeof(TextAsset)) return new TextAsset { name = Path.GetFileName(path), bytes = bytes } as T;
            if (typeof(T) != typeof(Sprite)) return null;
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(bytes)) return null;
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero) as T;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            // Completes at once and unloads nothing, whereas Unity unloads unused assets and
            // completes later.
            op.Complete();
            return op;
        }
    }
}

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        internal static readonly Dictionary<string, string> metadata = new Dictionary<string, string>();
        public static void SetUserMetadata(string key, string value) => metadata[key] = value;
        public static string GetUserMetadata(string key) => metadata.TryGetValue(key, out var value) ? value : null;
    }
}
