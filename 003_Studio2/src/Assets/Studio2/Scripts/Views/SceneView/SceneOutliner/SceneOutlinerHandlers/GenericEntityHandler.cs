/*
 * Wraps entities in plain UIGenericEntity items and builds their context menu from the active
 * scene and the item; all other behaviour comes from BaseEntityHandler.
 */
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using Entities;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutliner.SceneOutlinerContextMenuBuilders;
using Serilog;
using Studio2.Scripts.Managers;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class GenericEntityHandler : BaseEntityHandler<UIGenericEntity>
    {
        public GenericEntityHandler(IStudioMixPanelTrackingManager mixPanelTrackingManager, ILogger logger) : base(mixPanelTrackingManager, logger)
        {
        }

        protected override UIGenericEntity SceneItemConstructor(Entity entity)
        {
            var genericEntity = new UIGenericEntity(entity);
            return genericEntity;
        }

        protected override ContextMenuBuilderBase GetContextMenuBuilder(UIGenericEntity item)
        {
            // The menu builder takes the scene first and the item second, unlike the other
            // builders in these handlers.
            return new GenericEntityContextMenuBuilder(ActiveScene, item);
        }
    }
}
