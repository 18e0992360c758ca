/*
 * Builds a one-item context menu for a generic scene entity; its Rename action asks the entity to
 * start renaming.
 */
using Studio2.Scripts.Models.Sources.ContextMenu;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using StudioRuntimes;
using System.Collections.Generic;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutliner.SceneOutlinerContextMenuBuilders
{
    public class GenericEntityContextMenuBuilder : ContextMenuBuilderBase
    {
        private readonly ISceneOutlinerItem _uiEntity;

        public GenericEntityContextMenuBuilder(IStudioScene activeScene, ISceneOutlinerItem uiEntity) : base(activeScene)
        {
            _uiEntity = uiEntity;
        }

        public override List<IContextMenuItem> GetContextMenuItems()
        {
            // The entity is cast to UIGenericEntity only when the item is clicked, not when the
            // menu is built.
            return new List<IContextMenuItem>
            {
                new ContextMenuItem("Rename", onClick: () => (_uiEntity as UIGenericEntity).RaiseOnStartRenameRequested())
            };
        }
    }
}
