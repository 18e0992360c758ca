/*
 * Displays one shortcut: its name and, once the entry starts, its key combinations handed to the
 * keys manager.
 */
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts
{
    public class KeyboardShortcutEntry : DataViewEntryWithProperty<ShortcutCombination>
    {
        [SerializeField] private ShortcutKeysManager shortcutKeysManager;

        /// <summary>
        /// ViewName uses the shortcut name, while the displayed ShortcutName uses its nice name.
        /// </summary>
        protected override string ViewName => value.GetShortcutName();

        protected override void OnEntryStart()
        {
            base.OnEntryStart();

            var shortcutsList = value.GetInputCombinationList();
            shortcutKeysManager.SetShortcutsList(shortcutsList);
        }

        public string ShortcutName => value.GetShortcutNiceName();

        public bool HasIcon => false;
    }
}
