// Stands in for UnityEngine.Input and KeyCode (the old input manager): the host presses and releases
// keys and moves the mouse; "Down"/"Up" hold for the frame in which the change happened.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Space = 32, A = 97, D = 100, E = 101, I = 105, Q = 113, S = 115, W = 119, Delete = 127,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, (bool down, int frame)> changed = new Dictionary<KeyCode, (bool, int)>();

        static (string text, int frame) typed = ("", 0);
        public static Vector3 mousePosition { get; set; }

        /// <summary>The host types characters ('\b' erases, '\n' is Enter) that arrive with the next frame.</summary>
        public static void TypeText(string characters) => typed = (characters, Time.frameCount + 1);
        internal static string inputString => typed.frame == Time.frameCount ? typed.text : "";

        /// <summary>The host presses (true) or releases (false) a key or mouse button before the next frame.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down ? !held.Add(key) : !held.Remove(key)) return;
            changed[key] = (down, Time.frameCount + 1);
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Changed(key, true);
        public static bool GetMouseButtonDown(int button) => Changed(KeyCode.Mouse0 + button, true);
        public static bool GetMouseButtonUp(int button) => Changed(KeyCode.Mouse0 + button, false);
        public static bool anyKeyDown
        {
            get { foreach (var k in changed.Keys) if (Changed(k, true)) return true; return false; }
        }

        static bool Changed(KeyCode key, bool down)
            => changed.TryGetValue(key, out var c) && c.down == down && c.frame == Time.frameCount;
    }
}
