/*
 * Lists dropdown options as selectable entries through its base instancer. It owns one linked
 * list, which is set as the data source once in Awake. SetDataSource relinks that same list to the
 * caller's list instead of replacing the source, so the base always observes one object. As each
 * entry is created, the one whose value equals the stored selected option is marked selected.
 * Entry height and layout padding are exposed so that the panel can size itself to its contents.
 */
using System;
using Assets.Studio2.Scripts.Models.Sources;
using Entities.Abstractions.Generics;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown
{
    [RequireComponent(typeof(VerticalLayoutGroup))]
    public class GenericDropdownManager : SelectListEntryGenericInstancer<DropdownSelectionEntry>, ISerializedProperty
    {
        /// <summary>
        /// Acts as a proxy for whatever list was passed last. Unlinking and clearing it before each
        /// relink keeps the old list's items from remaining.
        /// </summary>
        private readonly LinkedEventList<GenericDropdownOption> _dropdownOptions = new LinkedEventList<GenericDropdownOption>();
        
        private GenericDropdownOption _selectedOption;
        
        public event EventHandler onValueChanged; // ISerializedProperty
        
        protected override void Awake()
        {
            base.Awake();
            
            // This runs after base.Awake and is the only time the source is set. Every later
            // change goes through UnLinkAndClear and LinkTo on this same list.
            SetDataSource(_dropdownOptions);
        }

        protected override void OnEntryToBeCreated(DropdownSelectionEntry entry)
        {
            base.OnEntryToBeCreated(entry);

            // Selection is decided per entry as it is created, using Equals against the option
            // stored by SetDataSource.
            if (entry.value.Equals(_selectedOption))
            {
                entry.SetSelected(true);
            }
        }
        
        public void SetDataSource(EventList<GenericDropdownOption> dataSourceList, GenericDropdownOption selectedOption, string emptyText = "")
        {
            // The selection is stored before relinking, so any entries built from the new list are
            // compared against the new selection and not the previous one.
            _selectedOption = selectedOption;
            _dropdownOptions.UnLinkAndClear();
            _dropdownOptions.LinkTo(dataSourceList);
            
            
            // Both null and "" fall back to the default empty message.
            EmptyStateText = string.IsNullOrEmpty(emptyText) ? "List is empty" : emptyText;
            
            RaiseOnValueChanged();
        }

        public int GetDropdownOptionsCount()
        {
            return _dropdownOptions.Count;
        }

        protected void RaiseOnValueChanged()
        {
            onValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public float GetEntryHeight()
        {
            // Uses the prefab's height rather than a live entry's height, so it still works when
            // the list has no entries.
            return UnityHelper.GetRectTransform(prefabSource).rect.height;
        }

        public float GetVerticalPadding()
        {
            VerticalLayoutGroup verticalLayoutGroup = GetComponent<VerticalLayoutGroup>();
            // For example, a top padding of 6 and a bottom padding of 4 give 10.
            return verticalLayoutGroup.padding.top + verticalLayoutGroup.padding.bottom;
        }
        
        public string EmptyStateText { get; private set; }

        /// <summary>
        /// Reads the linked list, so it turns true as soon as the linked source is emptied.
        /// </summary>
        public bool ShowEmptyState => _dropdownOptions.Count == 0;

        GameObject ISerializedProperty.gameObject => this.gameObject;
    }
}
