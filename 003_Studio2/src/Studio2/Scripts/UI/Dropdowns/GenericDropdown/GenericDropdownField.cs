/*
 * Provides the clickable field side of a dropdown. RequestOpenDropdown only raises
 * onDropdownOpenRequest and leaves the opening to its listeners. InitializeDropdown fetches the
 * panel from hookRequest, fills it with the options and this field's width, subscribes to its
 * selection and calls GrabControl on the hook. The panel's selections are re-raised as
 * onDropdownOptionSelected until the hook reports the panel closed, and then both subscriptions
 * are removed. The panel reference is shared by the open and close requests, which use its
 * visibility to ignore repeated calls.
 */
using System;
using Assets.Studio2.Scripts.Models.Sources;
using Entities.Abstractions.Generics;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown
{
    public class GenericDropdownField : MonoBehaviour
    {
        [SerializeField] private Button _buttonElement;
        public FloatingPanelHookOnRequest hookRequest;

        private GenericDropdownPanel _genericDropdownPanel;
        
        public event EventHandler onDropdownOpenRequest;
        public event EventHandler<GenericDropdownOption> onDropdownOptionSelected;
        
        /// <summary>
        /// Treats the closed panel as the dropdown panel, and removes the selection and close
        /// subscriptions made in InitializeDropdown, so that each initialize is paired with exactly
        /// one close.
        /// </summary>
        private void HookRequest_onPanelClosed(object sender, Jalvorix.Smartsuit.Studio.FloatingPanel panelClosed)
        {
            (panelClosed as GenericDropdownPanel).onEntrySelected -= GenericDropdownPanel_onEntrySelected;
            hookRequest.onPanelClosed -= HookRequest_onPanelClosed;
        }

        private void GenericDropdownPanel_onEntrySelected(object sender, GenericDropdownOption dropdownOptionSelected)
        {
            // The sender becomes this field rather than the panel, so listeners can tell which
            // field produced the option.
            onDropdownOptionSelected?.Invoke(this, dropdownOptionSelected);
        }
        
        public void InitializeDropdown(EventList<GenericDropdownOption> datasource, GenericDropdownOption selectedOption, string emptyText = "")
        {
            // The panel is fetched again on every initialize and kept so that RequestOpenDropdown
            // and RequestCloseDropdown can check whether it is visible.
            _genericDropdownPanel = (GenericDropdownPanel)hookRequest.GetFloatingPanel();
            // The width is read at call time from this field's RectTransform, so the panel matches
            // the field's current size.
            _genericDropdownPanel.UpdatePanelContent(datasource, GetFieldWidth, selectedOption, emptyText);
            _genericDropdownPanel.onEntrySelected += GenericDropdownPanel_onEntrySelected;
            // Because the close handler unsubscribes both handlers, initializing again after a
            // close does not raise each selection twice.
            hookRequest.onPanelClosed += HookRequest_onPanelClosed;
            
            hookRequest.GrabControl();
        }
        
        public void InitializeDropdown(EventList<GenericDropdownOption> datasource, string selectedOption, string emptyText = "")
        {
            // The string is wrapped in a new option, so whether a list entry shows as selected
            // depends on GenericDropdownOption equality and not on reference identity.
            GenericDropdownOption option = new GenericDropdownOption(selectedOption);
            InitializeDropdown(datasource, option, emptyText);
        }

        public void RequestOpenDropdown()
        {
            // If the panel is already showing, no request is raised. Otherwise listeners get a
            // null sender.
            if (_genericDropdownPanel != null && _genericDropdownPanel.IsVisible)
                return;
            
            onDropdownOpenRequest?.Invoke(null, EventArgs.Empty);
        }
        
        public void RequestCloseDropdown()
        {
            if (_genericDropdownPanel == null || !_genericDropdownPanel.IsVisible)
                return;

            _genericDropdownPanel.CloseFloatingPanel();
            // The reference is dropped so that a later open request is not blocked by the stale
            // panel's visibility.
            _genericDropdownPanel = null;
        }

        public void SetInteractable(bool isInteractable)
        {
            _buttonElement.interactable = isInteractable;
        }
        
        // Determine the width of the field as to update the panel size accordingly
        private float GetFieldWidth => UnityHelper.GetRectTransform(this).rect.width;
    }
}
