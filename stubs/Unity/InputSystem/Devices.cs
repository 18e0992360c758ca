// Stands in for the Input System's keyboard and mouse (UnityEngine.InputSystem Keyboard, Mouse, Key,
// Controls.ButtonControl/KeyControl/Vector2Control, Utilities.ReadOnlyArray): the host presses keys and
// buttons or moves the mouse; "this frame" holds for the frame the change arrives in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus,
        NumpadMinus, NumpadPeriod, NumpadEquals, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6,
        Numpad7, Numpad8, Numpad9, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, OEM1, OEM2, OEM3, OEM4, OEM5, IMESelected,
        AltGr = RightAlt, LeftApple = LeftMeta, RightApple = RightMeta,
    }

    public class Keyboard
    {
        readonly KeyControl[] keys = Enum.GetValues(typeof(Key)).Cast<Key>().Where(k => k != Key.None).Distinct()
            .Select(k => new KeyControl(k)).ToArray();

        /// <summary>
        /// A device always exists here, as with Mouse.current, and the host can replace it; Unity's
        /// current is null when no such device is present and has no public setter.
        /// </summary>
        public static Keyboard current { get; set; } = new Keyboard();
        public ReadOnlyArray<KeyControl> allKeys => keys;
        public KeyControl this[Key key] => keys.First(k => k.keyCode == key);
    }

    public class Mouse
    {
        public static Mouse current { get; set; } = new Mouse();
        public Vector2Control scroll { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();
        public ButtonControl forwardButton { get; } = new ButtonControl();
        public ButtonControl backButton { get; } = new ButtonControl();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        bool pressed;
        int changedFrame = -1;

        /// <summary>The host presses or releases the button; the change arrives with the next frame.</summary>
        public void SetPressed(bool down)
        {
            if (pressed == down) return;
            pressed = down;
            changedFrame = Time.frameCount + 1;
        }
        public bool wasPressedThisFrame => pressed && changedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => !pressed && changedFrame == Time.frameCount;
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key key) { keyCode = key; }
        public Key keyCode { get; }
    }

    public class Vector2Control
    {
        (Vector2 value, int frame) last;
        /// <summary>The host sets the value the next frame reads.</summary>
        public void SetValue(Vector2 value) => last = (value, Time.frameCount + 1);
        /// <summary>
        /// The value reads back only in the frame after SetValue and is zero otherwise, and a
        /// second SetValue before that frame replaces the first; Unity's scroll and delta add up a
        /// frame's movement.
        /// </summary>
        public Vector2 ReadValue() => last.frame == Time.frameCount ? last.value : Vector2.zero;
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<T> : IReadOnlyList<T>
    {
        readonly T[] items;
        public ReadOnlyArray(T[] items) { this.items = items ?? Array.Empty<T>(); }
        public static implicit operator ReadOnlyArray<T>(T[] items) => new ReadOnlyArray<T>(items);
        public int Count => items?.Length ?? 0;
        public T this[int index] => items[index];
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(items ?? Array.Empty<T>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
