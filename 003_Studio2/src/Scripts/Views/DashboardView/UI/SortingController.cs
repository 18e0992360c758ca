/*
 * Drives a sort-type dropdown and a sort-order toggle for a shared SortingOption. Initialize must
 * come first, because opening the dropdown throws without the available types. On opening, options
 * are built from the types' description texts, and the current type is preselected. A selection is
 * parsed back from its description and written into the same SortingOption instance. The change
 * event and a binding refresh follow. SortingOption serializes with JSON names and defaults to
 * last-modified, descending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Entities.Abstractions.Generics;
using Entities.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using Assets.Studio2.Scripts.Models.Sources;

namespace Studio2.Scripts.Views.DashboardView.UI
{
    public class SortingController : SerializedPropertyBase
    {
        [SerializeField] GenericDropdownField _sortingTypeDropdown;

        SortingOption _selectedSortingOption;
        List<SortingTypes> _availableSortingTypes;

        public event EventHandler<SortingOption> onSortingOptionChanged;

        protected override void Awake()
        {
            base.Awake();

            _sortingTypeDropdown.onDropdownOpenRequest += SortingTypeDropdown_onDropdownOpenRequest;
            _sortingTypeDropdown.onDropdownOptionSelected += SortingTypeDropdown_onDropdownOptionSelected;
        }
        void OnDestroy()
        {
            _sortingTypeDropdown.onDropdownOpenRequest -= SortingTypeDropdown_onDropdownOpenRequest;
            _sortingTypeDropdown.onDropdownOptionSelected -= SortingTypeDropdown_onDropdownOptionSelected;
        }
        void SortingTypeDropdown_onDropdownOpenRequest(object sender, EventArgs e)
        {
            // Guards against the dropdown opening before Initialize supplied the available types.
            if (_availableSortingTypes == null) throw new NullReferenceException(nameof(_availableSortingTypes));

            EventList<GenericDropdownOption> initializationList = new EventList<GenericDropdownOption>();
            foreach (var option in _availableSortingTypes.Select(x => new GenericDropdownOption(x.GetDescription())))
            {
                initializationList.Add(option);
            }
            // Single throws if the current type is missing from the available list or two types
            // share a description.
            var selectedOption = initializationList.Single(x => x.Name == _selectedSortingOption.SortingType.GetDescription());

            _sortingTypeDropdown.InitializeDropdown(initializationList, selectedOption);
        }
        void SortingTypeDropdown_onDropdownOptionSelected(object sender, GenericDropdownOption e)
        {
            // Option names are description texts, so the enum is recovered by description; an
            // unmatched name throws.
            if (!e.Name.TryGetEnumFromDescription<SortingTypes>(out var sortType))
            {
                throw new InvalidOperationException("Failed to parse " + nameof(SortingTypes) + " from selected option name: " + e.Name);
            }

            // Reselecting the current type raises no event.
            if (sortType == _selectedSortingOption.SortingType) return;

            // Mutates the instance given to Initialize, so the caller's reference sees the new
            // type too.
            _selectedSortingOption.SetSortingType(sortType);

            onSortingOptionChanged?.Invoke(this, _selectedSortingOption);
            RaiseOnValueChanged();
        }

        public void Initialize(SortingOption selectedOption, List<SortingTypes> availableSortingTypes)
        {
            _selectedSortingOption = selectedOption;
            _availableSortingTypes = availableSortingTypes;
            RaiseOnValueChanged();
        }

        public string SelectedSortTypeText => _selectedSortingOption?.SortingType.GetDescription();
        /// <summary>
        /// A null option shows the ascending arrow.
        /// </summary>
        public string SelectedSortOrderText => _selectedSortingOption is { IsDescending: true } ? "↓" : "↑";

        public void ToggleSortOrder()
        {
            // Flips the order in place on the shared instance and always notifies, unlike type
            // selection.
            _selectedSortingOption.ToggleSortingOrder();

            onSortingOptionChanged?.Invoke(this, _selectedSortingOption);
            RaiseOnValueChanged();
        }
    }
    public class SortingOption
    {
        [JsonProperty("sortingType")] public SortingTypes SortingType { get; private set; }
        [JsonProperty("isDescending")] public bool IsDescending { get; private set; }

        [JsonConstructor]
        public SortingOption(SortingTypes sortingType = SortingTypes.ByLastModifiedDate, bool isDescending = true)
        {
            SortingType = sortingType;
            IsDescending = isDescending;
        }

        public void SetSortingType(SortingTypes sortingType)
        {
            SortingType = sortingType;
        }

        public void ToggleSortingOrder()
        {
            IsDescending = !IsDescending;
        }
    }
}
