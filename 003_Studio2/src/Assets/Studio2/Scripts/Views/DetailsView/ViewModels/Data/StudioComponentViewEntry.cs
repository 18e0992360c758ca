/*
 * View entry for one entity component in the details panel. On start it hands its property list to
 * the component manager, builds a ComponentMethod for each of the component's exposed methods, and
 * fills the property list from the exposed properties when the entity has components. Later calls
 * pass the active scene and value refreshes on to the methods and the manager, toggle expansion
 * while notifying listeners, and ask the scene presenter to remove the component.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.ExposedDetails;
using Entities.ExposedDetails.Methods;
using Entities.ExposedDetails.RootContainers;
using Entities.Persistence;
using Studio2.Scripts.Models.Sources;
using Studio2.Scripts.Views.DetailsView;
using Studio2.Scripts.Views.DetailsView.UI;
using StudioRuntimes;
using UnityEngine;

namespace Studio2.Scripts.DetailsView.UI
{
    public class DetailsEntityComponentViewEntry : DataViewEntryWithProperty<EntityComponent>
    {
        public bool IsExpanded { get; private set; }

        private readonly EventList<BaseExposedDetail> _properties = new EventList<BaseExposedDetail>();

        public readonly EventList<ComponentMethod> ComponentMethods = new EventList<ComponentMethod>();

        [SerializeField] private StudioComponentManager studioComponentManager;

        public event EventHandler<EntityComponent> onComponentSelected;

        private IStudioScene _activeScene;

        protected override string ViewName => value.FriendlyName;

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            // The manager receives the list while it is still empty; the properties are added to
            // that same list further down.
            studioComponentManager.SetDataSource(_properties);

            IExposedList<ExposedMethodContainer<EntityComponent>> exposedMethods =
                ExposedMethodFactory.GetMethods(value);
            foreach (ExposedMethodContainer<EntityComponent> exposedMethodContainer in exposedMethods)
            {
                ComponentMethods.Add(new ComponentMethod(exposedMethodContainer));
            }

            // Properties are read only when the owning entity has at least one component;
            // otherwise the list stays empty.
            if (value.entity.components.Count > 0)
            {
                ExposedComponent exposedComponent = ExposedPropertyFactory.GetProperties(value, (World)value.entity.world);
                _properties.AddRange(exposedComponent.exposedDetails);
            }
        }

        public string Name => value.FriendlyName;

        /// <summary>
        /// Flips the current state through the overload below.
        /// </summary>
        public void ToggleExpand()
        {
            ToggleExpand(!IsExpanded);
        }

        /// <summary>
        /// Raises onComponentSelected and the value-changed notification on every call, even when
        /// the expanded state does not change.
        /// </summary>
        public void ToggleExpand(bool expand)
        {
            IsExpanded = expand;
            onComponentSelected?.Invoke(this, value);
            RaiseOnValueChanged();
        }

        public void UpdateActiveScene(IStudioScene studioScene)
        {
            _activeScene = studioScene;

            // Each method and the manager need the scene so their later actions use it; before
            // OnEntryStart the method list is still empty and only the manager is updated.
            for (int i = 0; i < ComponentMethods.Count; i++)
            {
                ComponentMethods[i].UpdateActiveScene(_activeScene);
            }

            studioComponentManager.UpdateActiveScene(_activeScene);
        }

        /// <summary>
        /// Passes the path straight to the manager, which refreshes its child values.
        /// </summary>
        public void UpdateValues(string path)
        {
            studioComponentManager.UpdateChildrenValues(path);
        }

        /// <summary>
        /// Removal is handed to the presenter singleton rather than done on the entity here.
        /// </summary>
        public void RemoveComponentFromEntity()
        {
            ScenePresenter.instance.RequestRemoveEntityComponent(value);
        }
    }
}
