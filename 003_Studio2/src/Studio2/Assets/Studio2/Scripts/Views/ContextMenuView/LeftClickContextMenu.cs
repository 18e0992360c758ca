/*
 * Invoker that opens the CONTEXT_MENU_FROM_PANEL_HOOK menu on a click. Awake sets its invoker type
 * after the base setup has run.
 */
using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Studio2.Scripts.Views.ContextMenuView
{
    public  class LeftClickContextMenu : ContextMenuInvokerBase
    {

        protected override FloatingPanelIdentity floatingPanelIdentity { get; } = FloatingPanelIdentity.CONTEXT_MENU_FROM_PANEL_HOOK;
        protected override void Awake()
        {
            base.Awake();
            menuInvokerType = InvokerType.ON_CLICK;
        }
    }
}
