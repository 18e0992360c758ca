using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Jalvorix.Smartsuit.Studio
{
    public class FloatingPanelHookHierarchy : FloatingPanelHook
    {
        [SerializeField]
        private bool _updatePivot;
        
        [SerializeField]
        private Vector2 _newPivot;
        
        // Order of studio/floating panel game object hierarchy determines ordering in rendering order
        public void GrabControl()
        {
            // Unity's bool check also treats a destroyed panel as absent.
            if(!panel) return;
            panel.SetPanelVisibility(true);
            // Reparenting moves the panel to this hook's place in the hierarchy, which sets its
            // draw order.
            panel.transform.SetParent(this.transform);
        }

        protected override void UpdatePanelPosition()
        {
            // Update position of controlled panel to be at (0,0)
            // if it is parented under hook.
            // Panel should have same pivot as hook
            if (panel.transform.parent == this.transform)
            {
                if (_updatePivot)
                {
                    // The pivot is set before zeroing, because the local position is placed at the
                    // pivot.
                    panel.PanelTransform.pivot = _newPivot;
                }

                panel.transform.localPosition = Vector3.zero;
            }
        }
    }
}
