/*
 * Panel opened by LeftClickContextMenu under the shared CONTEXT_MENU_FROM_PANEL_HOOK identity,
 * drawn with its arrow at the top.
 */
using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Studio2.Scripts.Views.ContextMenuView
{
    public class LeftClickContextMenuPanel : ContextMenuPanel
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.CONTEXT_MENU_FROM_PANEL_HOOK;
        protected override ContextMenuArrowDirections ArrowDirection { get; set; } = ContextMenuArrowDirections.TOP;
    }
}
