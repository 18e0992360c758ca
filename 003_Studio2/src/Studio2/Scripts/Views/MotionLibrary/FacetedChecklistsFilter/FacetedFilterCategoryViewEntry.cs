/*
 * Builds one toggle per value of the facet when the entry starts, and turns the user's clicks on
 * those toggles into onFilterToggleRequested events carrying the value and its new state.
 * SetEnabledParameters goes the other way: it writes the search's current state onto the toggles
 * while _showingState is set, so those writes are not sent back as requests. FilterName follows
 * the value toggled last, whether it was turned on or off, and falls back to the facet's own name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvorix.Smartsuit.Studio;
using JalvorixSession.models;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.MotionLibrary.FacetedChecklistsFilter
{
    /// <summary>A facet of the search filters: a header that opens its checklist and one toggle a value.</summary>
    public class FacetedFilterCategoryViewEntry : DataViewEntry<FacetedFilter>
    {
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private GameObject elementsPanel;
        [SerializeField] private Toggle parameterTogglePrefab;

        /// <summary>
        /// Pairs are kept in creation order, and both EnabledParameters and SetEnabledParameters
        /// match a toggle to the search by GetFilterParameterName.
        /// </summary>
        private readonly List<(IMotionLibrarySearchParameter parameter, Toggle toggle)> _toggles = new List<(IMotionLibrarySearchParameter, Toggle)>();
        private IMotionLibrarySearchParameter _lastToggled;
        /// <summary>
        /// Set only while SetEnabledParameters writes isOn, so the toggle listeners can tell a
        /// state shown by the code from a click.
        /// </summary>
        private bool _showingState;

        public event EventHandler<FacetedFilterToggleRequestArgs> onFilterToggleRequested;

        protected override string ViewName => value?.filterName;
        /// <summary>
        /// Returns null when nothing has been toggled and no facet is bound.
        /// </summary>
        public string FilterName => _lastToggled?.GetFilterParameterDisplayName() ?? value?.niceName;
        public bool IsElementsPanelOpen => elementsPanel != null && elementsPanel.activeSelf;
        public IReadOnlyList<string> EnabledParameters => _toggles.Where(t => t.toggle.isOn).Select(t => t.parameter.GetFilterParameterName()).ToList();

        protected override void OnEntryStart()
        {
            if (titleText != null)
                titleText.text = value.niceName;
            // Without a prefab or a panel no toggles are made, so EnabledParameters stays empty
            // and SetEnabledParameters has nothing to set.
            if (parameterTogglePrefab == null || elementsPanel == null)
                return;
            foreach (IMotionLibrarySearchParameter parameter in value.parameters)
            {
                Toggle toggle = Instantiate(parameterTogglePrefab, elementsPanel.transform);
                toggle.gameObject.SetActive(true);
                // Set before the listener is attached, so this initial value raises no request.
                toggle.isOn = false;
                // Each iteration has its own parameter, so each toggle reports its own value.
                toggle.onValueChanged.AddListener(isOn => { if (!_showingState) RequestToggle(parameter, isOn); });
                _toggles.Add((parameter, toggle));
            }
        }

        /// <summary>Asks the search to turn a value of this facet on or off.</summary>
        public void RequestToggle(IMotionLibrarySearchParameter parameter, bool isEnabled)
        {
            // Remembered for disable requests too, so FilterName names the value touched last even
            // once it is off.
            _lastToggled = parameter;
            onFilterToggleRequested?.Invoke(this, new FacetedFilterToggleRequestArgs(parameter, isEnabled, this));
        }

        public void ToggleElementsPanel() => SetElementsPanelOpenState(!IsElementsPanelOpen);

        public void SetElementsPanelOpenState(bool isOpen)
        {
            if (elementsPanel != null)
                elementsPanel.SetActive(isOpen);
        }

        /// <summary>Shows which values the search uses; a facet with some on opens unless told to collapse.</summary>
        public void SetEnabledParameters(List<string> enabledParameters, bool collapseFacet)
        {
            _showingState = true;
            foreach (var (parameter, toggle) in _toggles)
                toggle.isOn = enabledParameters?.Contains(parameter.GetFilterParameterName()) == true;
            _showingState = false;
            // The facet opens only when some value is on and collapsing was not asked; a null or
            // empty list closes it, because null > 0 is false.
            SetElementsPanelOpenState(!collapseFacet && enabledParameters?.Count > 0);
        }
    }
}
