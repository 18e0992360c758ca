/*
 * Hosts the dropdown manager inside a scrolling floating panel. UpdatePanelContent hands the
 * options to the manager and then sizes the panel: its height comes from the clamped option count,
 * the entry height and the padding, and its width is supplied by the caller. The manager's
 * selection is forwarded as onEntrySelected, and after that the panel closes itself. The
 * subscription to the manager lasts from Awake to OnDestroy.
 */
using System;
using Assets.Studio2.Scripts.Models.Sources;
using Entities.Abstractions.Generics;
using Jalvorix.Smartsuit.Studio;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown
{
    [RequireComponent(typeof(LayoutElement))]
    [RequireComponent(typeof(ScrollRect))]
    public class GenericDropdownPanel : PopupFloatingPanelSerializedProperty
    {
        [SerializeField] private GenericDropdownManager genericDropdownManager;

        public event EventHandler<GenericDropdownOption> onEntrySelected;
        
        private const int MIN_ENTRIES = 1;
        /// <summary>
        /// Limits how many rows the panel is sized for. Options beyond this count scroll inside the
        /// ScrollRect.
        /// </summary>
        private const int MAX_ENTRIES = 7;
        
        protected override void Awake()
        {
            base.Awake();
            genericDropdownManager.onEntrySelected += GenericDropdownManager_onEntrySelected;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            genericDropdownManager.onEntrySelected -= GenericDropdownManager_onEntrySelected;
        }

        public void UpdatePanelContent(EventList<GenericDropdownOption> dataSource, float panelWidth, GenericDropdownOption selectedOption, string emptyText = "")
        {
            genericDropdownManager.SetDataSource(dataSource, selectedOption, emptyText);
            
            // For example, 10 options with 30-unit entries and 8 units of padding give 7 × 30 + 8
            // = 218. With zero options, one row is kept so that the empty-state text has space.
            float panelHeight = GetEntriesToDisplay() * genericDropdownManager.GetEntryHeight();
            panelHeight += genericDropdownManager.GetVerticalPadding();
            
            UnityHelper.GetRectTransform(this).sizeDelta = new Vector2(panelWidth, panelHeight);
            GetComponent<LayoutElement>().preferredHeight = panelHeight;
            // The ScrollRect is rebuilt after both sizes are set, so that it lays out against the
            // new height.
            GetComponent<ScrollRect>().Rebuild(CanvasUpdate.PostLayout);
            
            RaiseOnValueChanged();
        }
        
        private int GetEntriesToDisplay()
        {
            return Math.Clamp(genericDropdownManager.GetDropdownOptionsCount(), MIN_ENTRIES, MAX_ENTRIES);
        }

        private void GenericDropdownManager_onEntrySelected(object sender, DropdownSelectionEntry selectedEntry)
        {
            // A null selection is ignored, and the panel stays open.
            if (selectedEntry == null)
                return;

            onEntrySelected?.Invoke(this, selectedEntry.value);
            // The option is raised before closing, so listeners such as the field still hold their
            // subscription when it arrives.
            CloseFloatingPanel();
        }

        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.GENERIC_DROPDOWN_PANEL;
    }
}
