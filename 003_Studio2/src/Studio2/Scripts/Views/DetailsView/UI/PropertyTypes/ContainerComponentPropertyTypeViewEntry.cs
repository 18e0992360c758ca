/*
 * Shows a container property's nested details as an indented child list and, for event-list
 * containers, lets the user add, remove and reorder items. InitializeDataSource links the child
 * list to the container's nested details and sets name, icon, edit flags and expansion. The child
 * manager reports remove and reorder requests by index; these are range-checked where shown and
 * passed to the active scene. Adding goes through the shared add panel: a picked Type is
 * instantiated and handed to the scene. UpdateActiveScene must be called before any edit, since
 * every edit goes through that scene.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.ExposedDetails;
using Entities.ExposedDetails.DetailContainers;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.DetailsView.UI.PropertyTypes.ContainerProperties.EventListItemManagement;
using Studio2.Scripts.Views.DetailsView.UI.StudioComponentPropertyEntry;
using StudioRuntimes;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.DetailsView.UI.PropertyTypes
{
    public class ContainerComponentPropertyTypeViewEntry : ComponentPropertyTypeViewEntry<ExposedContainer>
    {
        [SerializeField]
        private VerticalLayoutGroup containerLayoutGroup;
        [SerializeField]
        private FloatingPanelHookOnRequest floatingPanelHookOnRequest;
        public EventListComponentPropertiesItemsManager
            eventListComponentPropertiesItemsManager;
        /// <summary>
        /// Types offered in the add panel; replaced only when an event-list container supplies
        /// instance types.
        /// </summary>
        private readonly List<System.Type> instancedTypes = new List<System.Type>();
        private ExposedContainer exposedContainer;
        private IStudioScene activeScene;

        /// <summary>
        /// Linked to the container's nestedDetails; the child manager is bound to this one list in
        /// Awake and never rebound.
        /// </summary>
        private readonly LinkedEventList<BaseExposedDetail> subDataSource = new LinkedEventList<BaseExposedDetail>();
        public string ContainerName { get; private set; } = "-not set-";
        public bool IsExpanded { get; private set; }
        public bool IsExpandable { get; private set; } = true;

        protected override void Awake()
        {
            base.Awake();
            eventListComponentPropertiesItemsManager.SetDataSource(subDataSource);
            eventListComponentPropertiesItemsManager.onRemoveEntry += EventListComponentPropertiesItemsManager_onRemoveEntry;
            eventListComponentPropertiesItemsManager.onReArrangeEntry +=
                EventListComponentPropertiesItemsManager_onReArrangeEntry;
        }
        
        private void OnDestroy()
        {
            eventListComponentPropertiesItemsManager.onRemoveEntry -= EventListComponentPropertiesItemsManager_onRemoveEntry;
            eventListComponentPropertiesItemsManager.onReArrangeEntry -=
                EventListComponentPropertiesItemsManager_onReArrangeEntry;
        }

        private void EventListComponentPropertiesItemsManager_onReArrangeEntry(object sender, SetIndex e)
        {
            if (exposedContainer != null)
            {
                // Both indexes must lie in 0..Count-1; e.g. with 3 items, MoveDown on index 2 asks
                // for 3 and is dropped, yet RaiseOnValueChanged below still runs.
                if (exposedContainer is ExposedEventListContainer exposedEventListContainer &&
                    e.newIndex < exposedEventListContainer.nestedDetails.Count &&
                    e.newIndex >= 0 &&
                    e.oldIndex < exposedEventListContainer.nestedDetails.Count &&
                    e.oldIndex >= 0)
                {
                    activeScene.MoveInExposedEventListContainer(exposedEventListContainer, e.oldIndex, e.newIndex);
                }
            }
            RaiseOnValueChanged();
        }

        private void EventListComponentPropertiesItemsManager_onRemoveEntry(object sender, int e)
        {
            if (exposedContainer != null)
            {
                // Only event-list containers accept removal; the index is passed on unchecked.
                if (exposedContainer is ExposedEventListContainer exposedEventListContainer)
                {
                    activeScene.RemoveFromExposedEventListContainer(exposedEventListContainer, e);
                    RaiseOnValueChanged();
                }
            }
        }

        public void UpdateActiveScene(IStudioScene studioScene)
        {
            this.activeScene = studioScene;
            
        }

        public void InitializeDataSource(ExposedContainer data)
        {
            this.exposedContainer = data;
            
            if (exposedContainer != null)
            {
                subDataSource.LinkTo(exposedContainer.nestedDetails);
            }
            else
            {
                subDataSource.UnLinkAndClear();
            }

            // Every container passes through the event-list setup; for other container types the
            // cast yields null, so editing and reordering are switched off and no add icon shows.
            InitializeEExposedEventListContainer(exposedContainer as ExposedEventListContainer);

            if (exposedContainer is ExposedClassContainer exposedClassContainer)
            {
                InitializeExposedClassContainer(exposedClassContainer);
            }

            SetIcon(exposedContainer);
            RaiseOnValueChanged();
        }

        private void InitializeEExposedEventListContainer(ExposedEventListContainer exposedEventListContainer)
        {
            var isModifiable = exposedEventListContainer?.isModifiable ?? false;
            var isReorderable = exposedEventListContainer?.isReorderable ?? false;
            
            var instanceTypes = exposedEventListContainer?.instanceTypes;
            
            SetEditIcon(isModifiable);

            // The name is set here for every container, not only event lists.
            ContainerName = exposedContainer.GetFriendlyName();
            
            if (instanceTypes!=null)
            {
                instancedTypes.Clear();
                instancedTypes.AddRange(instanceTypes);
            }

            eventListComponentPropertiesItemsManager.SetEditableEntries(isModifiable, isReorderable);
        }
        
        

        private void InitializeExposedClassContainer(ExposedClassContainer exposedClassContainer)
        {
            IsExpandable = exposedClassContainer.isExpandable;
            // Non-expandable class containers are always shown expanded with no indent; expandable
            // ones start collapsed and indented by 12.
            IsExpanded = !IsExpandable;
            
            if (!IsExpandable)
            {
                containerLayoutGroup.padding.left = 0;
                return;
            }
            
            containerLayoutGroup.padding.left = 12;
        }

        private void SetIcon(ExposedContainer data)
        {
            // The icon is looked up by the container's friendly name in the icon config; no match
            // clears HasIcon.
            if(StudioIconManager.Config.detailsPanelContainerTypes.Contains(data.GetFriendlyName()))
            {
                IconSprite = StudioIconManager.Config.detailsPanelContainerTypes[data.GetFriendlyName()];
                HasIcon = true;
            }
            else
            {
                HasIcon = false;
            }
            RaiseOnValueChanged();
        }

        public Sprite IconSprite;
        public bool HasIcon { get; private set; }
        public bool HasAddIcon { get; private set; }

        private void SetEditIcon(bool editable)
        {
            HasAddIcon = editable;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Does nothing for a container marked non-expandable, so it stays expanded.
        /// </summary>
        public void ToggleExpanded()
        {
            if (IsExpandable)
            {
                IsExpanded = !IsExpanded;
                RaiseOnValueChanged();
            }
        }


        public void OpenAddNewItemPanel()
        {
            AddNewPropertyEventListPanel panel =
                FloatingPanel.Get<AddNewPropertyEventListPanel>(FloatingPanelIdentity.ADD_COMPONENT_EVENTLIST_ITEM_VIEW);

            // The shared panel is filled with this entry's types before opening; its handlers are
            // attached per opening and detached on close.
            panel.InitializeDate(instancedTypes);

            panel.OpenFloatingPanel();

            panel.onTypeSelected += Panel_onTypeSelected;
            panel.onPanelClose += Panel_onPanelClose;

            floatingPanelHookOnRequest.GrabControl();
        }
        
        
        
        /// <summary>
        /// Clears the selection so the next opening of this shared panel starts with nothing
        /// chosen, and detaches both handlers.
        /// </summary>
        private void Panel_onPanelClose(object sender, System.EventArgs e)
        {
            (sender as AddNewPropertyEventListPanel).DeselectEntries();
            (sender as AddNewPropertyEventListPanel).onTypeSelected -= Panel_onTypeSelected;
            (sender as AddNewPropertyEventListPanel).onPanelClose -= Panel_onPanelClose;
        }

        /// <summary>
        /// The select handler is detached first, so only one item is added per opening even if
        /// another pick arrives before the panel hides.
        /// </summary>
        private void Panel_onTypeSelected(object sender, System.Type e)
        {
            (sender as AddNewPropertyEventListPanel).onTypeSelected -= Panel_onTypeSelected;
            (sender as AddNewPropertyEventListPanel).SetPanelVisibility(false);
            
            
            if (e != null)
            {
                
                if (exposedContainer is ExposedEventListContainer eExposedEventListContainer)
                {
                    // Activator.CreateInstance needs a public parameterless constructor on the
                    // picked Type and throws otherwise.
                    activeScene.AddToExposedEventListContainer(eExposedEventListContainer, System.Activator.CreateInstance(e));
                }
            }

            // Expanded afterwards so the new item is visible; this also happens when nothing was
            // added.
            IsExpanded = true;
            RaiseOnValueChanged();
        }
    }
}
