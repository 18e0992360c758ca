/*
 * Floating panel listing Types that can be instantiated into an event list and reporting which one
 * the user picks. Awake binds the selector to an internal list that InitializeDate refills. The
 * selector's entry event is listened to only between OnPanelOpen and OnPanelClose, and each
 * non-null pick is raised as onTypeSelected with that entry's Type.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Abstractions.Generics;
using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes.ContainerProperties.EventListItemManagement
{
    public class AddNewPropertyEventListPanel : FloatingPanelSerializedProperty
    {
        [SerializeField]
        private InstantiatedEventListSelectorManager instantiatedEventListSelectorManager;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.ADD_COMPONENT_EVENTLIST_ITEM_VIEW;
        public event EventHandler<Type> onTypeSelected;

        /// <summary>
        /// Same list instance for the panel's lifetime, so the selector bound in Awake sees refills
        /// made by InitializeDate.
        /// </summary>
        private readonly EventList<Type> instantiationTypes = new EventList<Type>();

        protected override void Awake()
        {
            base.Awake();
            instantiatedEventListSelectorManager.SetDataSource(instantiationTypes);
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();

            instantiatedEventListSelectorManager.onEntrySelected += InstantiatedEventListSelectorManager_onEntrySelected;
        }
        
        protected override void OnPanelClose()
        {
            base.OnPanelClose();
            instantiatedEventListSelectorManager.onEntrySelected -= InstantiatedEventListSelectorManager_onEntrySelected;
        }

        private void InstantiatedEventListSelectorManager_onEntrySelected(object sender, InstantiatedEventListSelectorEntry e)
        {
            if (e != null)
            {
                onTypeSelected?.Invoke(this, e?.value);
            }
        }

        /// <summary>
        /// Replaces the contents rather than the list; calling it again before reopening discards
        /// the earlier types.
        /// </summary>
        public void InitializeDate(List<Type> instantiationTypes)
        {
            this.instantiationTypes.Clear();
            this.instantiationTypes.AddRange(instantiationTypes);
        }

        public void DeselectEntries()
        {
            instantiatedEventListSelectorManager.DeselectEntries();
        }
    }
}
