using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Managers;
namespace Studio2.Scripts.Views.ContextMenuView
{
    using UnityEngine;

    /// <summary>
    /// Context menu that appear when you press the right click of the mouse on top of an object.
    /// </summary>
    public class RightClickContextMenu : ContextMenuInvokerBase
    {
        protected override FloatingPanelIdentity floatingPanelIdentity { get; } = FloatingPanelIdentity.RIGHT_CLICK_CONTEXT_MENU_VIEW;

        protected override void Awake()
        {
            // These values are set after base.Awake so they override the base defaults. The menu
            // has no arrow, moves to the click position, and is not tied to any hook.
            base.Awake();
            menuInvokerType = InvokerType.ON_RIGHT_CLICK;
            this._contextMenuDirection = ContextMenuArrowDirections.NONE;
            this.moveFloatingPanelToClickPosition = true;
            this.floatingPanelHookOnRequest = null;
        }
    }
}
