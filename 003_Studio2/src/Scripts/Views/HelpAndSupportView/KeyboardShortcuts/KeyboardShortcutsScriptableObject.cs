/*
 * Turns shortcut data into UI list entries for a keyboard-shortcuts help view. KeyDisplay wraps
 * one key or mouse action and maps it to a readable label, and KeyEntry shows that label.
 * ShortcutKeysManager rebuilds an observable list of KeyDisplay values and binds it as the data
 * source of its entry instancer. ShortcutContextsManager does the same for shortcut contexts: it
 * binds its list in Awake, marks the entry for the first context as selected as entries are built,
 * and lets callers select a context by its type. Both managers bind their list once and afterwards
 * only change its contents, so the same list object stays the data source.
 */
using System.Collections.Generic;
using Entities.Abstractions.Generics;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Models;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts
{
    /// <summary>
    /// Holds a single key or mouse action and derives its on-screen label, so one KeyDisplay backs
    /// one KeyEntry in the shortcut keys list.
    /// </summary>
    public class KeyDisplay
    {
        /// <summary>
        /// Public and writable; because keyName is recomputed on every read, changing this field
        /// changes the label the next time it is read.
        /// </summary>
        public KeysAndMouseActions key;

        /// <summary>
        /// Expression-bodied, so the switch in GetKeyNiceName runs on each access rather than being
        /// cached at construction.
        /// </summary>
        public string keyName => GetKeyNiceName();

        public KeyDisplay(KeysAndMouseActions key)
        {
            this.key = key;
        }

        /// <summary>
        /// Maps each enum value to a short label through a switch. Letters and top-row digits give
        /// just the character (Digit1 gives "1"), punctuation gives the symbol itself (Quote gives
        /// "'", Backslash gives a single backslash), and numpad keys are prefixed with "Numpad "
        /// (NumpadDivide gives "Numpad /").
        /// </summary>
        string GetKeyNiceName()
        {
            switch (key)
            {
                // None breaks out of the switch and reaches the return after it, so it gets the
                // same "None" label as unmatched values.
                case KeysAndMouseActions.None:
                    break;
                case KeysAndMouseActions.Space:
                    return "Space";
                case KeysAndMouseActions.Enter:
                    return "Enter";
                case KeysAndMouseActions.Tab:
                    return "Tab";
                case KeysAndMouseActions.Backquote:
                    return "Backquote";
                case KeysAndMouseActions.Quote:
                    return "'";
                case KeysAndMouseActions.Semicolon:
                    return ";";
                case KeysAndMouseActions.Comma:
                    return ",";
                case KeysAndMouseActions.Period:
                    return ".";
                case KeysAndMouseActions.Slash:
                    return "/";
                case KeysAndMouseActions.Backslash:
                    return "\\";
                case KeysAndMouseActions.LeftBracket:
                    return "[";
                case KeysAndMouseActions.RightBracket:
                    return "]";
                case KeysAndMouseActions.Minus:
                    return "-";
                case KeysAndMouseActions.Equals:
                    return "=";
                case KeysAndMouseActions.A:
                    return "A";
                case KeysAndMouseActions.B:
                    return "B";
                case KeysAndMouseActions.C:
                    return "C";
                case KeysAndMouseActions.D:
                    return "D";
                case KeysAndMouseActions.E:
                    return "E";
                case KeysAndMouseActions.F:
                    return "F";
                case KeysAndMouseActions.G:
                    return "G";
                case KeysAndMouseActions.H:
                    return "H";
                case KeysAndMouseActions.I:
                    return "I";
                case KeysAndMouseActions.J:
                    return "J";
                case KeysAndMouseActions.K:
                    return "K";
                case KeysAndMouseActions.L:
                    return "L";
                case KeysAndMouseActions.M:
                    return "M";
                case KeysAndMouseActions.N:
                    return "N";
                case KeysAndMouseActions.O:
                    return "O";
                case KeysAndMouseActions.P:
                    return "P";
                case KeysAndMouseActions.Q:
                    return "Q";
                case KeysAndMouseActions.R:
                    return "R";
                case KeysAndMouseActions.S:
                    return "S";
                case KeysAndMouseActions.T:
                    return "T";
                case KeysAndMouseActions.U:
                    return "U";
                case KeysAndMouseActions.V:
                    return "V";
                case KeysAndMouseActions.W:
                    return "W";
                case KeysAndMouseActions.X:
                    return "X";
                case KeysAndMouseActions.Y:
                    return "Y";
                case KeysAndMouseActions.Z:
                    return "Z";
                case KeysAndMouseActions.Digit1:
                    return "1";
                case KeysAndMouseActions.Digit2:
                    return "2";
                case KeysAndMouseActions.Digit3:
                    return "3";
                case KeysAndMouseActions.Digit4:
                    return "4";
                case KeysAndMouseActions.Digit5:
                    return "5";
                case KeysAndMouseActions.Digit6:
                    return "6";
                case KeysAndMouseActions.Digit7:
                    return "7";
                case KeysAndMouseActions.Digit8:
                    return "8";
                case KeysAndMouseActions.Digit9:
                    return "9";
                case KeysAndMouseActions.Digit0:
                    return "0";
                // Modifier keys use an "L " or "R " prefix for the side; AltGr is labelled "R Alt"
                // so it pairs with "L Alt".
                case KeysAndMouseActions.LeftShift:
                    return "L Shift";
                case KeysAndMouseActions.RightShift:
                    return "R Shift";
                case KeysAndMouseActions.LeftAlt:
                    return "L Alt";
                case KeysAndMouseActions.AltGr:
                    return "R Alt";
                case KeysAndMouseActions.LeftCtrl:
                    return "L Ctrl";
                case KeysAndMouseActions.RightCtrl:
                    return "R Ctrl";
                case KeysAndMouseActions.LeftApple:
                    return "L Meta";
                case KeysAndMouseActions.RightApple:
                    return "R Apple";
                case KeysAndMouseActions.ContextMenu:
                    return "Context Menu";
                case KeysAndMouseActions.Escape:
                    return "Escape";
                case KeysAndMouseActions.LeftArrow:
                    return "Left Arrow";
                case KeysAndMouseActions.RightArrow:
                    return "Right Arrow";
                case KeysAndMouseActions.UpArrow:
                    return "Up Arrow";
                case KeysAndMouseActions.DownArrow:
                    return "Down Arrow";
                case KeysAndMouseActions.Backspace:
                    return "Backspace";
                case KeysAndMouseActions.PageDown:
                    return "Page Down";
                case KeysAndMouseActions.PageUp:
                    return "Page Up";
                case KeysAndMouseActions.Home:
                    return "Home";
                case KeysAndMouseActions.End:
                    return "End";
                case KeysAndMouseActions.Insert:
                    return "Insert";
                case KeysAndMouseActions.Delete:
                    return "Delete";
                case KeysAndMouseActions.CapsLock:
                    return "CapsLock";
                case KeysAndMouseActions.NumLock:
                    return "NumLock";
                case KeysAndMouseActions.PrintScreen:
                    return "Print Screen";
                case KeysAndMouseActions.ScrollLock:
                    return "ScrollLock";
                case KeysAndMouseActions.Pause:
                    return "Pause";
                case KeysAndMouseActions.NumpadEnter:
                    return "Numpad Enter";
                case KeysAndMouseActions.NumpadDivide:
                    return "Numpad /";
                case KeysAndMouseActions.NumpadMultiply:
                    return "Numpad *";
                case KeysAndMouseActions.NumpadPlus:
                    return "Numpad +";
                case KeysAndMouseActions.NumpadMinus:
                    return "Numpad -";
                case KeysAndMouseActions.NumpadPeriod:
                    return "Numpad .";
                case KeysAndMouseActions.NumpadEquals:
                    return "Numpad =";
                case KeysAndMouseActions.Numpad0:
                    return "Numpad 0";
                case KeysAndMouseActions.Numpad1:
                    return "Numpad 1";
                case KeysAndMouseActions.Numpad2:
                    return "Numpad 2";
                case KeysAndMouseActions.Numpad3:
                    return "Numpad 3";
                case KeysAndMouseActions.Numpad4:
                    return "Numpad 4";
                case KeysAndMouseActions.Numpad5:
                    return "Numpad 5";
                case KeysAndMouseActions.Numpad6:
                    return "Numpad 6";
                case KeysAndMouseActions.Numpad7:
                    return "Numpad 7";
                case KeysAndMouseActions.Numpad8:
                    return "Numpad 8";
                case KeysAndMouseActions.Numpad9:
                    return "Numpad 9";
                case KeysAndMouseActions.F1:
                    return "F1";
                case KeysAndMouseActions.F2:
                    return "F2";
                case KeysAndMouseActions.F3:
                    return "F3";
                case KeysAndMouseActions.F4:
                    return "F4";
                case KeysAndMouseActions.F5:
                    return "F5";
                case KeysAndMouseActions.F6:
                    return "F6";
                case KeysAndMouseActions.F7:
                    return "F7";
                case KeysAndMouseActions.F8:
                    return "F8";
                case KeysAndMouseActions.F9:
                    return "F9";
                case KeysAndMouseActions.F10:
                    return "F10";
                case KeysAndMouseActions.F11:
                    return "F11";
                case KeysAndMouseActions.F12:
                    return "F12";
                // OEM keys and IMESelected have no friendlier text here, so their label is the
                // enum member name.
                case KeysAndMouseActions.OEM1:
                    return "OEM1";
                case KeysAndMouseActions.OEM2:
                    return "OEM2";
                case KeysAndMouseActions.OEM3:
                    return "OEM3";
                case KeysAndMouseActions.OEM4:
                    return "OEM4";
                case KeysAndMouseActions.OEM5:
                    return "OEM5";
                case KeysAndMouseActions.IMESelected:
                    return "IMESelected";
                // Mouse actions are labelled as gestures rather than buttons, for example
                // MouseMovement shows as "Drag".
                case KeysAndMouseActions.MouseScroll:
                    return "Mouse Scroll";
                case KeysAndMouseActions.MouseMovement:
                    return "Drag";
                case KeysAndMouseActions.MouseRightButton:
                    return "Right Click";
                case KeysAndMouseActions.MouseMiddleButton:
                    return "Middle Click";
                case KeysAndMouseActions.MouseFowardButton:
                    return "Forward Click";
                case KeysAndMouseActions.MouseBackButton:
                    return "Back Click";
                // Any enum value without its own case, including values added to the enum later,
                // is shown as "None".
                default:
                    return "None";
            }

            return "None";
        }
    }

    /// <summary>
    /// List row for one key of a shortcut; its value is the KeyDisplay supplied by
    /// ShortcutKeysManager's data source.
    /// </summary>
    public class KeyEntry : DataViewEntryWithProperty<KeyDisplay>, ISerializedProperty
    {
        /// <summary>
        /// Built from the KeyDisplay's ToString, while the readable label is exposed separately
        /// through Key.
        /// </summary>
        protected override string ViewName => value.ToString();

        /// <summary>
        /// Readable label such as "L Ctrl" or "Right Click", taken from the wrapped KeyDisplay.
        /// </summary>
        public string Key => value.keyName;
        /// <summary>
        /// Explicit implementation so ISerializedProperty consumers reach this component's own
        /// GameObject.
        /// </summary>
        GameObject ISerializedProperty.gameObject => gameObject;

        public KeyEntry() : base()
        {
        }
    }

    /// <summary>
    /// Selectable list row for one shortcut context; selection state comes from the selected-list
    /// base and is surfaced through IsSelected.
    /// </summary>
    public class ShortcutContextEntry : SelectedListDataViewEntryWithProperty<ShortcutContext>, ISerializedProperty
    {
        public override string displayName => value.ToString();
        /// <summary>
        /// Readable context name comes from the context's own GetContextNiceName, separate from
        /// displayName, which uses ToString.
        /// </summary>
        public string ContextName => value.GetContextNiceName();
        public bool IsSelected => isSelected;

        GameObject ISerializedProperty.gameObject => gameObject;

        public ShortcutContextEntry() : base()
        {
        }
    }

    /// <summary>
    /// Instancer for the context selector list; it creates one ShortcutContextEntry per item in
    /// shortcutContexts and keeps a selection among them.
    /// </summary>
    public class ShortcutContextsManager : SelectListEntryGenericInstancer<ShortcutContextEntry>
    {
        /// <summary>
        /// Readonly so the instance given to SetDataSource is never replaced; callers change only
        /// its contents.
        /// </summary>
        readonly EventList<ShortcutContextBase> shortcutContexts = new EventList<ShortcutContextBase>();

        /// <summary>
        /// Base Awake runs first so the instancer is set up before the list is attached as its data
        /// source.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            SetDataSource(shortcutContexts);
        }

        /// <summary>
        /// Each new entry is selected only if it wraps the first context in the list, so after a
        /// rebuild the first context is the one shown as selected.
        /// </summary>
        protected override void OnEntryToBeCreated(ShortcutContextEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            // Compares with == against index 0, so it assumes the list already holds at least one
            // context whenever an entry is being built.
            entry.SetSelected(entry.value == shortcutContexts[0]);
        }

        /// <summary>
        /// Replaces the whole set of contexts: clears first, then adds all given contexts in their
        /// list order, which decides which one is first and therefore initially selected.
        /// </summary>
        public void SetShortcutContexts(List<ShortcutContext> shortcutContexts)
        {
            this.shortcutContexts.Clear();
            this.shortcutContexts.AddRange(shortcutContexts);
        }

        /// <summary>
        /// Selects the first entry whose context reports the given type; when no entry matches, the
        /// null result skips RequestSelect and the current selection stays as it was.
        /// </summary>
        public void SelectContext(ShortcutContextType context)
        {
            ShortcutContextEntry foundEntry = entries.Find(x => x.value.GetContextType() == context);
            foundEntry?.RequestSelect();
        }
    }

    /// <summary>
    /// Instancer for the row of key labels that make up one shortcut; it creates a KeyEntry for
    /// each KeyDisplay in shortcutKeys.
    /// </summary>
    public class ShortcutKeysManager : EntryGenericInstancer<KeyEntry>
    {
        /// <summary>
        /// Bound once in Awake and then only cleared and refilled, so the instancer keeps watching
        /// the same list.
        /// </summary>
        readonly EventList<KeyDisplay> shortcutKeys = new EventList<KeyDisplay>();

        protected override void Awake()
        {
            base.Awake();
            SetDataSource(shortcutKeys);
        }

        /// <summary>
        /// Rebuilds the key row from scratch. Order is kept and duplicates each get their own
        /// entry, so a list of LeftCtrl, LeftShift and S yields three entries labelled "L Ctrl", "L
        /// Shift" and "S".
        /// </summary>
        public void SetShortcutsList(List<KeysAndMouseActions> list)
        {
            ClearShortcutsList();
            // A null list leaves the row empty after the clear instead of throwing.
            if (list != null)
            {
                foreach (KeysAndMouseActions k in list)
                {
                    shortcutKeys.Add(new KeyDisplay(k));
                }
            }
        }

        public void ClearShortcutsList()
        {
            shortcutKeys.Clear();
        }

        /// <summary>
        /// True after ClearShortcutsList or after SetShortcutsList with a null or empty list.
        /// </summary>
        public bool IsEmpty() => shortcutKeys.Count == 0;
    }
}
