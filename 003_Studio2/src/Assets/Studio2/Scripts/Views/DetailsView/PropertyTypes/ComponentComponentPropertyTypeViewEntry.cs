/*
 * A view entry for a property that refers to another component. UpdateComponentList supplies the
 * candidate components. When the hooked floating panel opens, that list is handed to the selector
 * panel and the entry listens for a pick. A pick hides the panel and raises the chosen component
 * as the edit without assigning propertyValue here. Closing the panel removes both subscriptions,
 * so opening it again does not stack handlers.
 */
using System;
using System.Collections.Generic;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Components.Reference;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Views.ComponentSelectorView.UI;
using UnityEngine;

namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes
{
    public class ComponentComponentPropertyTypeViewEntry : ComponentPropertyTypeViewEntry<IComponentReference>
    {
        [SerializeField]
        private FloatingPanelHookOnRequest hookRequest;
        
        private EventList<EntityComponent> components = new();

        private void Start()
        {
            hookRequest.onPanelOpened += HookRequest_onPanelOpened;
        }

        private void OnDestroy()
        {
            hookRequest.onPanelOpened -= HookRequest_onPanelOpened;
        }

        private void HookRequest_onPanelOpened(object sender, Jalvorix.Smartsuit.Studio.FloatingPanel e)
        {
            var panel = e as ComponentSelectorPanel;
            panel.SetData(components);
            panel.onEntitySelected += Panel_onEntitySelected;
            panel.onPanelClose += Panel_onPanelClose;
        }

        public void UpdateComponentList(EventList<EntityComponent> comps)
        {
            // The list is cleared and refilled rather than replaced, so the same instance that was
            // passed to SetData receives the new components.
            components.Clear();
            components.AddRange(comps);
        }

        private void Panel_onEntitySelected(object sender, EntityComponent e)
        {
            (sender as ComponentSelectorPanel).SetPanelVisibility(false);
            RaiseEventUpdateUIAndProperty(e);
        }
        
        private void Panel_onPanelClose(object sender, EventArgs e)
        {
            (sender as ComponentSelectorPanel).onEntitySelected -= Panel_onEntitySelected;
            (sender as ComponentSelectorPanel).onPanelClose -= Panel_onPanelClose;
        }

        public string ComponentName => propertyValueT?.BaseComponent?.entity?.name ?? "-not set-";
        public bool IsReadonly => isReadOnlyBase;
    }
}
