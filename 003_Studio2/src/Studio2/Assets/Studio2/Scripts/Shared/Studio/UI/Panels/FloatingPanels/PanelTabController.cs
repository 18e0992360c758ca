/*
 * Enums for transform gizmo space and mode, with a DescriptionAttribute text on each member.
 * TransformControllerSpace has two members and TransformControllerState has five, each numbered
 * from 0 in declaration order.
 */
using Studio.Scripts.Jalvorix.UI.Panels;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using UnityEngine;

namespace Studio2.Scripts.Controllers.TransformGizmo
{
    public enum TransformControllerSpace
    {
        [System.ComponentModel.Description("Local")]
        Local,
        /// <summary>
        /// The attribute text is Global while the member is World, so code that reads the
        /// description gets Global.
        /// </summary>
        [System.ComponentModel.Description("Global")]
        World
    }    
    
    
    public enum TransformControllerState
    {
        [System.ComponentModel.Description("Select")]
        Select,
        [System.ComponentModel.Description("Position")]
        Position,
        [System.ComponentModel.Description("Rotate")] 
        Rotate,
        [System.ComponentModel.Description("Scale")]
        Scale,
        [System.ComponentModel.Description("Freeform")]
        FreeForm,
    }
}
