/*
 * Shows one group's keyboard shortcuts as entries, with an event list bound as the data source in
 * Awake.
 */
using Entities.Abstractions.Generics;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Models;
using System.Collections.Generic;

namespace Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts
{
    public class GroupShortcutsManager : EntryGenericInstancer<KeyboardShortcutEntry>
    {
        private readonly EventList<ShortcutCombination> groupShortcuts = new EventList<ShortcutCombination>();

        protected override void Awake()
        {
            base.Awake();

            SetDataSource(groupShortcuts);
        }

        public void SetGroupShortcuts(List<ShortcutCombination> shortcuts)
        {
            // Each call replaces the whole list: it is cleared, then filled with the given
            // shortcuts.
            groupShortcuts.Clear();
            groupShortcuts.AddRange(shortcuts);
        }
    }
}
