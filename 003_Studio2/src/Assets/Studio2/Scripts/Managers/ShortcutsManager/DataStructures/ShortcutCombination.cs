/*
 * Describes one shortcut as a serializable record holding the action name it is looked up by, a
 * display name and the list of keys and mouse actions that form it. It also carries flags for
 * refiring while held and for dummy entries. Apart from the constructor it only reads these values
 * back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Studio2.Scripts.Managers.ShortcutsManager.DataStructures
{
    [Serializable]
    public class ShortcutCombination
    {
        [SerializeField] private List<KeysAndMouseActions> inputKeyCombinationList;
        [SerializeField] private string shortcutName;
        [SerializeField] private string shortcutNiceName;
        [SerializeField] private bool refiresIfHeld;

        public readonly bool isDummy;
        
        public ShortcutCombination(string shortcutName, List<KeysAndMouseActions> inputKeyCombinationList,
            string shortcutNiceName = "", bool isDummy = false, bool refiresIfHeld = false)
        {
            this.shortcutName = shortcutName;
            // An empty or null nice name falls back to the action name, so "undo" with no nice
            // name displays as "undo".
            this.shortcutNiceName = string.IsNullOrEmpty(shortcutNiceName) ? shortcutName : shortcutNiceName;
            this.inputKeyCombinationList = inputKeyCombinationList;
            this.isDummy = isDummy;
            this.refiresIfHeld = refiresIfHeld;
        }

        public bool IsMouseAction()
        {
            // True when the combination contains mouse scroll or mouse movement anywhere in the
            // list, whatever other keys it holds.
            return inputKeyCombinationList.Contains(KeysAndMouseActions.MouseScroll) ||
                   inputKeyCombinationList.Contains(KeysAndMouseActions.MouseMovement);
        }

        public string GetShortcutName()
        {
            return shortcutName;
        }

        public string GetShortcutNiceName()
        {
            return shortcutNiceName;
        }

        public List<KeysAndMouseActions> GetInputCombinationList()
        {
            return inputKeyCombinationList;
        }

        public bool GetRefireIfHeld()
        {
            return refiresIfHeld;
        }
    }
}
