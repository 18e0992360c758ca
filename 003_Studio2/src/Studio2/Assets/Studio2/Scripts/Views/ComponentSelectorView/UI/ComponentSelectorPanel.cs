/*
 * Popup panel that lists entity components and reports which one the user picks. Its own list is
 * bound to the popup manager once in Awake. SetData then replaces the list's contents in place so
 * that binding stays valid, and selections are relayed through onEntitySelected.
 */
using Entities.Components;
using Entities.Abstractions.Generics;
using Jalvorix.Smartsuit.Studio;
using System;
using UnityEngine;

namespace Studio2.Scripts.Views.ComponentSelectorView.UI
{
    public class ComponentSelectorPanel : FloatingPanelSerializedProperty
    {
        [SerializeField]
        private ComponentSelectorPopUpManager componentSelectorPopUpManager;
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.COMPONENT_SELECTOR_VIEW;

        private readonly EventList<EntityComponent> components = new EventList<EntityComponent>();

        public event System.EventHandler<EntityComponent> onEntitySelected;

        protected override void Awake()
        {
            base.Awake();
            componentSelectorPopUpManager.SetDataSource(components);
        }

        protected override void Start()
        {
            base.Start();
            // Subscribed in Start and removed in OnDestroy, each after the base handler has run.
            componentSelectorPopUpManager.onEntrySelected += ComponentSelectorPopUpManager_onEntrySelected;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            componentSelectorPopUpManager.onEntrySelected -= ComponentSelectorPopUpManager_onEntrySelected;
        }

        private void ComponentSelectorPopUpManager_onEntrySelected(object sender, ComponentSelectorPopUpEntry e)
        {
            // Null selections are dropped here; a null result is sent only by SetValueToNone.
            if (e != null)
            {
                onEntitySelected?.Invoke(this, e.value);
            }
        }

        public void SetData(EventList<EntityComponent> comps)
        {
            components.Clear();
            components.AddRange(comps);
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Reports "no component" to listeners as null, then hides the panel.
        /// </summary>
        public void SetValueToNone()
        {
            onEntitySelected?.Invoke(this, null);
            SetPanelVisibility(false);
        }
    }
}
