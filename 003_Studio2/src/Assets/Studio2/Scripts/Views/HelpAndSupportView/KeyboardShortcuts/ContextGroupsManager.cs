/*
 * Lists the shortcut groups of one context as selectable entries and gives each entry the
 * shortcuts mapped to its group. The groups come from the keys of the dictionary passed to
 * SetContextGroupsAndShortcuts, and each new entry looks up its shortcuts in that dictionary.
 */
using Entities.Abstractions.Generics;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Models;
using System.Collections.Generic;

namespace Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts
{
    public class ContextGroupsManager : SelectListEntryGenericInstancer<ContextGroupEntry>
    {
        private readonly EventList<ShortcutGroup> contextGroups = new EventList<ShortcutGroup>();
        private Dictionary<ShortcutGroup, List<ShortcutCombination>> contextGroupsAndShortcuts;

        protected override void Awake()
        {
            base.Awake();

            SetDataSource(contextGroups);
        }

        protected override void OnEntryToBeCreated(ContextGroupEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            UpdateGroupShortcuts(entry);
        }

        public void SetContextGroupsAndShortcuts(Dictionary<ShortcutGroup, List<ShortcutCombination>> contextGroupsAndShortcuts)
        {
            // Stored before the list is refilled, because entries created for the new keys read
            // their shortcuts from it.
            this.contextGroupsAndShortcuts = contextGroupsAndShortcuts;
            contextGroups.Clear();
            contextGroups.AddRange(contextGroupsAndShortcuts.Keys);
        }

        private void UpdateGroupShortcuts(ContextGroupEntry contextGroupEntry)
        {
            // Matches by group name, so the first group with that name is used.
            var shortcutGroup = contextGroups.Find(shortcutGroup => shortcutGroup.groupName == contextGroupEntry.GroupName);

            var shortcuts = contextGroupsAndShortcuts[shortcutGroup];

            contextGroupEntry.SetGroupShortcuts(shortcuts);
        }

    }
}
