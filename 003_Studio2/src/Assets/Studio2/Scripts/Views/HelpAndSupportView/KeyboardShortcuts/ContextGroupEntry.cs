/*
 * A selectable list entry for one shortcut group: it exposes the group's name, colours its label
 * by selection state and forwards the group's shortcuts to its child shortcut list.
 */
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI.ColorManagement;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts
{
    public class ContextGroupEntry : SelectedListDataViewEntryWithProperty<ShortcutGroup>, ISerializedProperty
    {
        [SerializeField] private GroupShortcutsManager groupShortcutsManager;

        public override string displayName => value.ToString();

        private Color selectedColor => StudioColorManager.GetColor(UIColorTags.PrimaryTextNormal);
        private Color unselectedColor => StudioColorManager.GetColor(UIColorTags.TextDisabled);

        public string GroupName => value.groupName;

        /// <summary>
        /// Primary text colour while selected, disabled text colour otherwise; both are looked up
        /// on each read.
        /// </summary>
        public Color GroupEntryColor { get { return isSelected ? selectedColor : unselectedColor; } }

        public void SetGroupShortcuts(List<ShortcutCombination> shortcuts)
        {
            groupShortcutsManager.SetGroupShortcuts(shortcuts);
        }
    }
}
