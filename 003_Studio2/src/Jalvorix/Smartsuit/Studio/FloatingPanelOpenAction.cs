/*
 * Configured action that opens, closes or toggles the panel with a given identity, passing its own
 * GameObject as context, and copies that panel's visibility into Value every frame.
 */
using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Jalvorix.Smartsuit.Studio
{
public class FloatingPanelOpenAction: MonoBehaviour
{
    [SerializeField]
    private bool _allow;

    [SerializeField]
    private FloatingPanelIdentity _identity;

    public enum FloatingPanelAction
    {
        OPEN,
        CLOSE,
        TOGGLE,
    }

    [SerializeField]
    private FloatingPanelAction _action;

    public bool Value { get; private set; }
    
    public void DoIt()
    {
        // Does nothing unless _allow is set; Get must find a registered panel, or the calls below
        // fail on null.
        if (!_allow) return; 
        var panel = FloatingPanel.Get(_identity);
        switch (_action)
        {
            case FloatingPanelAction.OPEN :
                panel.SetPanelVisibilityWithContext(this.gameObject, true);
                // Opening also raises the panel's canvas to the front.
                panel.BringToTop();
                break;
            case FloatingPanelAction.CLOSE :
                panel.SetPanelVisibilityWithContext(this.gameObject, false);
                break;
            case FloatingPanelAction.TOGGLE :
                panel.SetPanelVisibilityWithContext(this.gameObject, !panel.IsVisible);
                break;
        }
    }
    
    
    private void Awake()
    {
	    var panel = FloatingPanel.Get(_identity);
	    if (panel)
	    {
		    Value = panel.IsVisible;
	    }
    }

    private void LateUpdate()
    {
	    var panel = FloatingPanel.Get(_identity);
	    if (panel)
	    {
		    Value = panel.IsVisible;
	    }
	    else
	    {
		    // Value is false while no panel with this identity is registered.
		    Value = false;
	    }
    }
}
}
