/*
 * Keeps the details panel's component list in step with the scene selection. Awake gives the panel
 * manager a linked list and subscribes to the presenter's selection event, and OnDestroy
 * unsubscribes. Each selection change links the list to the new entity's components or clears it,
 * updates Name, and raises a change notification.
 */
using Assets.Studio2.Scripts.Views.SceneView;
using Entities.Components;
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.DetailsView.UI;
using StudioRuntimes;
using UnityEngine;

namespace Studio2.Scripts.DetailsView.UI
{
    public class EntityDetailsPanel : SerializedPropertyBase
    {
        [SerializeField] private SceneRightDetailsPanelManager sceneRightDetailsPanelManager;

        private readonly LinkedEventList<EntityComponent> _dataSourceComponent = new();

        /// <summary>
        /// This text is shown only until the first selection change; after that, an empty selection
        /// shows a different text.
        /// </summary>
        public string Name { get; private set; } = "Not Selected";

        protected override void Awake()
        {
            base.Awake();
            sceneRightDetailsPanelManager.SetDataSource(_dataSourceComponent);
            // ScenePresenter.instance must already exist when this Awake runs.
            ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
        }

        protected void OnDestroy()
        {
            ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
        }

        private void ScenePresenter_onSelectedSceneItemChanged(object sender,
            Assets.Studio2.Scripts.Views.SceneView.SelectedSceneItemChangedEventArgs e)
        {
            // The check is on the selected entity, but the name is taken from the selected item.
            if (e.NewSelectedEntity != null)
            {
                Name = e.NewSelectedItem.Name;
                _dataSourceComponent.LinkTo(e.NewSelectedEntity.components);
            }
            else
            {
                Name = "No entity selected";
                _dataSourceComponent.UnLinkAndClear();
            }

            RaiseOnValueChanged();
        }
    }
}
