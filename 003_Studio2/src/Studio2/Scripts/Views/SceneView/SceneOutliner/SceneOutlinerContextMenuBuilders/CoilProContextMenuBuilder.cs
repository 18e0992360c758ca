/*
 * Builds the context menu for a coil device entry in the scene outliner. Labels are chosen from
 * the device's state at the moment the menu is built. Each click forwards a toggle or action
 * request for that device to the scene presenter. The two visibility toggles are always present;
 * the height, ceiling-mount, reset and removal items are appended only outside clip isolation
 * mode.
 */
using Studio2.Scripts.Models.Sources.ContextMenu;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using StudioRuntimes;
using StudioRuntimes.Utilities;
using System.Collections.Generic;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutliner.SceneOutlinerContextMenuBuilders
{
    public class CoilProContextMenuBuilder : ContextMenuBuilderBase
    {
        private UICoilDevice _uiCoilDevice;
        public CoilProContextMenuBuilder(UICoilDevice uiCoilDevice, IStudioScene activeScene) : base(activeScene)
        {
            _uiCoilDevice = uiCoilDevice;
        }

        public override List<IContextMenuItem> GetContextMenuItems()
        {
            // Each toggle label names the change away from the state the device is in when the
            // menu opens, and the click asks the presenter to toggle that state.
            List<IContextMenuItem> contextMenuItems = new List<IContextMenuItem>
            {
                new ContextMenuItem(_uiCoilDevice.IsVisible ? "Hide device mesh" : "Show device mesh",() =>
                    ScenePresenter.instance.CoilVisibilityToggleRequest(_uiCoilDevice)),

                new ContextMenuItem(_uiCoilDevice.IsCaptureSpaceVisible ? "Hide capture space" : "Show capture space", () =>
                    ScenePresenter.instance.CoilCaptureSpaceVisibilityToggleRequest(_uiCoilDevice))
            };

            // Hide advanced options when in clip isolation mode
            if (!StudioUIManager.uiContextManager.IsInClipIsolationMode.Value)
            {
                // Dividers separate the visibility group, the placement group and the removal
                // item.
                contextMenuItems.Add(new ContextMenuDivider(""));
                contextMenuItems.Add(new ContextMenuItem(_uiCoilDevice.UsesCustomHeight ? "Disable manual height" : "Enable manual height", () =>
                    ScenePresenter.instance.CoilToggleUseCustomHeightRequest(_uiCoilDevice)));

                contextMenuItems.Add(new ContextMenuItem(_uiCoilDevice.IsInverted ? "Unset as ceiling mounted" : "Set as ceiling mounted", () =>
                    ScenePresenter.instance.CoilInvertToggleRequest(_uiCoilDevice)));

                contextMenuItems.Add(new ContextMenuItem("Reset to world origin", () =>
                    ScenePresenter.instance.CoilSetPositionToWorldOrigin(_uiCoilDevice)));

                contextMenuItems.Add(new ContextMenuDivider(""));
                // The removal item is enabled only when the scene helper reports that this item
                // type can be deleted from the active scene.
                contextMenuItems.Add(new ContextMenuItem("Remove from scene", onClick: () =>
                    ScenePresenter.instance.CoilRemoveFromScene(_uiCoilDevice),
                    StudioSceneHelper.CanBeDeleted(_uiCoilDevice.ItemType, ActiveScene),
                    null, null, true, false, false, null,
                    "delete", "Cannot currently remove a Coil Pro from scenes. Create a new scene instead."));
            }

            return contextMenuItems;
        }
    }
}
