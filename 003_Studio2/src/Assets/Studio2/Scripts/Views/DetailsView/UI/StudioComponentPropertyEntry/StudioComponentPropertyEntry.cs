/*
 * Shows one exposed detail of a component as a row in the details view. On start, it picks a
 * prefab by the detail's property type, instantiates a typed view entry and initialises it with
 * the current value and read-only flag. It then adds type-specific setup: enum options, a
 * container data source, or the list of referable components. User edits from that view go to the
 * active scene through SetExposedProperty. Remote updates arrive through UpdateValues, and scene
 * switches arrive through UpdateActiveScene. Choices from the edit context menu are re-raised as
 * onEditComponent.
 */
using System;
using Entities.ExposedDetails;
using Entities.ExposedDetails.DetailContainers;
using Entities.Persistence.IWorld;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Managers;
using StudioRuntimes;
using Studio2.Scripts.Views.DetailsView.UI.PropertyTypes;
using UnityEngine;
using TMPro;
using Studio2.Scripts.Models;
using Serilog;
using Assets.Studio2.Scripts.Managers;
using Entities.Components;
using Entities.Components.Reference;
using Entities.Abstractions.Generics;
using Entities;
using Entities.Enumerators;
using Studio2.Scripts.Views.DetailsView.UI.PropertyTypes.ContainerProperties.EventListItemManagement;

namespace Studio2.Scripts.Views.DetailsView.UI.StudioComponentPropertyEntry
{
    public class StudioComponentPropertyEntry : DataViewEntryWithProperty<BaseExposedDetail>
    {
        /// <summary>
        /// Raised with Delete by RemoveComponent, or with whichever option is picked in the edit
        /// context menu.
        /// </summary>
        public event EventHandler<EditContainerEntryOptions> onEditComponent;
        /// <summary>
        /// One view prefab per property type. A missing or null entry only logs a warning, and no
        /// property view is built.
        /// </summary>
        [SerializeField] private SerializedDictionary<ExposedPropertyType, ComponentPropertyTypeViewEntry> propertyTypePrefabs = new();
        [SerializeField] private Transform propertiesContainer;
        [SerializeField] private FloatingPanelHookOnRequest floatingPanelHookOnRequest;

        public readonly EventList<Enum> EnumSelectionDatasource = new();
        private IStudioScene _activeScene;
        /// <summary>
        /// Stays null when no prefab was found in OnEntryStart. UpdateValues and the type branches
        /// of UpdateActiveScene expect it to be set.
        /// </summary>
        private ComponentPropertyTypeViewEntry _instantiatedProperty;
        private Serilog.ILogger _logger;

        protected override string ViewName => value.GetFriendlyName();

        protected void Awake()
        {
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<StudioComponentPropertyEntry>().WithUnityContext(this);
        }

        protected override void OnEntryStart()
        {
            if (propertyTypePrefabs.TryGetValue(value.propertyType, out var prefab) == false || prefab == null)
            {
                _logger.Warning($"Prefab not assigned for type: {value.propertyType}", transform);
                return;
            }

            // The enum type comes from the runtime type of the current value, so an Enum detail
            // needs a non-null value. An enum with three members adds three options, in
            // declaration order.
            if (value.propertyType == ExposedPropertyType.Enum)
            {
                foreach (var enumValue in Enum.GetValues(value.GetValue().GetType()))
                {
                    EnumSelectionDatasource.Add((Enum)enumValue);
                }
            }
            
            // Passing false keeps the prefab's local layout under the container instead of
            // preserving its world position.
            _instantiatedProperty = Instantiate(prefab, propertiesContainer, false);
            _instantiatedProperty.Initialize(value.GetValue(), value.IsReadOnly());

            if (value.propertyType == ExposedPropertyType.Container)
            {
                // A Container detail must be an ExposedContainer; anything else throws
                // SystemException. The container view receives _activeScene, which may still be
                // null at this point.
                if (value is ExposedContainer container)
                {
                    (_instantiatedProperty as ContainerComponentPropertyTypeViewEntry).InitializeDataSource(container);
                    (_instantiatedProperty as ContainerComponentPropertyTypeViewEntry).UpdateActiveScene(_activeScene);                    
                }
                else
                {
                    throw new SystemException("Container is neither EventList or Class");
                }
            }
            else if (value.propertyType == ExposedPropertyType.Enum)
            {
                (_instantiatedProperty as EnumComponentPropertyTypeViewEntry).InitializeEnumDropDown(EnumSelectionDatasource);
            }

            // Subscribing after Initialize and the setup above means none of the setup steps
            // reaches the scene as an edit.
            _instantiatedProperty.onPropertyValueChanged += InstantiatedProperty_onPropertyValueChanged;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();

            if (_instantiatedProperty != null)
            {
                _instantiatedProperty.onPropertyValueChanged -= InstantiatedProperty_onPropertyValueChanged;
            }
        }

        public void UpdateActiveScene(IStudioScene studioScene)
        {
            _activeScene = studioScene;

            // For a component reference, every component in the scene's world whose type matches
            // the first generic argument of the leaf's valueType is collected and handed to the
            // view. With no scene, the view keeps its previous list. Containers get the scene even
            // when it is null, so clearing it propagates down.
            if (value.propertyType == ExposedPropertyType.ComponentReference && _activeScene != null)
            {
                var e = new ComponentsOfATypeInWorldEnumerable(_activeScene.world, ((ExposedLeaf)value).valueType.GetGenericArguments()[0]);

                EventList<EntityComponent> components = new();
                foreach (var item in e)
                {
                    components.Add(item);
                }

                (_instantiatedProperty as ComponentComponentPropertyTypeViewEntry).UpdateComponentList(components);
            }
            else if (value.propertyType == ExposedPropertyType.Container)
            {
                (_instantiatedProperty as ContainerComponentPropertyTypeViewEntry).UpdateActiveScene(_activeScene);
            }
        }

        /// <summary>
        /// Re-reads the value and read-only flag through Initialize. This refreshes the view
        /// without raising an edit, so a remote change is not written back. The path is used only
        /// to refresh a container's children.
        /// </summary>
        public void UpdateValues(string path)
        {
            _instantiatedProperty.Initialize(value.GetValue(), value.IsReadOnly());

            if (value.propertyType == ExposedPropertyType.Container)
            {
                (_instantiatedProperty as PropertyTypes.ContainerComponentPropertyTypeViewEntry).eventListComponentPropertiesItemsManager.UpdateChildrenValues(path);
            }
        }

        protected void InstantiatedProperty_onPropertyValueChanged(object sender, object e)
        {
            // Only leaf details are written to the scene; edits raised for any other detail kind
            // are ignored here.
            if (value is ExposedLeaf property)
            {
                _activeScene.SetExposedProperty(property, e);
            }
        }

        /// <summary>
        /// An entry counts as removable only when it is not reorderable. Removable true with
        /// reorderable false gives IsRemovable true, while reorderable true always gives
        /// IsRemovable false.
        /// </summary>
        public void SetRemovable(bool removable, bool reorderable)
        {
            IsRemovable = !reorderable & removable;
            IsReorderable = reorderable;
            RaiseOnValueChanged();
        }

        public string ComponentName => (value?.GetValue() as IComponentReference)?.BaseComponent?.entity?.name ?? "-not set-";
        public string Propertyname => value?.GetFriendlyName() ?? "-not set-";
        public bool IsReadonly => value.IsReadOnly();
        public bool IsRemovable { get; private set; }
        public bool IsReorderable { get; private set; }
        public bool IsHovered { get; private set; }

        public bool IsNotAContainer => value?.propertyType != ExposedPropertyType.Container;

        /// <summary>
        /// Null when no scene is active.
        /// </summary>
        public EventList<Entity> SceneEntities => _activeScene?.world.RootEntities;

        public void RemoveComponent()
        {
            onEditComponent?.Invoke(this, EditContainerEntryOptions.Delete);
        }

        /// <summary>
        /// Handlers are added each time the menu opens and removed when it closes, so only the
        /// current opening reports a choice.
        /// </summary>
        public void OpenEditContextMenu()
        {
            var panel = Jalvorix.Smartsuit.Studio.FloatingPanel.Get<EditEntryContextMenu>(Jalvorix.Smartsuit.Studio.FloatingPanelIdentity.EDIT_COMPONENT_EVENTLIST_ITEM_VIEW);

            panel.OpenFloatingPanel();

            panel.onEntrySelected += Panel_onEntrySelected;
            panel.onPanelClose += Panel_onPanelClose;
            floatingPanelHookOnRequest.GrabControl();
        }

        private void Panel_onPanelClose(object sender, EventArgs e)
        {
            (sender as EditEntryContextMenu).onEntrySelected -= Panel_onEntrySelected;
            (sender as EditEntryContextMenu).onPanelClose -= Panel_onPanelClose;
        }

        /// <summary>
        /// The menu is hidden before the chosen option is re-raised to listeners.
        /// </summary>
        private void Panel_onEntrySelected(object sender, EditContainerEntryOptions e)
        {
            (sender as EditEntryContextMenu).SetPanelVisibility(false);
            onEditComponent?.Invoke(this, e);
        }

        public void SetIsHovered(bool isHovered)
        {
            IsHovered = isHovered;
            RaiseOnValueChanged();
        }
    }
}
