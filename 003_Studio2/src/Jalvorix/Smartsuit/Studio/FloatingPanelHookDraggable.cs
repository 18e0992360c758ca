/*
 * Hook that lets the user drag its panel, storing the position as a fraction of the screen so the
 * panel keeps its relative place when the screen size changes. During a drag the target follows
 * the mouse movement since the drag began, is clamped to the screen, snapped to nearby edges of
 * other panels or the screen, and is then turned back into a relative position and a hook
 * position. When no drag is in progress, the relative position is read back from where the panel
 * is. LateUpdate in the base hook then places the panel from the hook.
 */
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvorix.Smartsuit.Studio
{
    public class FloatingPanelHookDraggable : FloatingPanelHookGeneric<Vector2>
    {
        /// <summary>
        /// When set, StartHook takes the starting relative position from its data instead of the
        /// hook's scene position.
        /// </summary>
        [SerializeField]
        private bool _crossSessionMemory = false;
        
        private Vector3 _hookPositionBeforeDrag;
        private Vector3 _mousePositionOnStartDrag;
        private Vector2 _hookRelativePosition;
        private bool _dragging;
        private Rect _previousPanelRect;
        private bool _previousPanelRectInitialized;
        
        /// <summary>
        /// Edges closer than this many screen units snap together.
        /// </summary>
        public float SnapDistance = 20;
        
        /// <summary>
        /// Lets one panel overlap another by up to 3 units and still treat it as a snap candidate.
        /// </summary>
        private const int SnapLeak = 3;

        protected override void StartHook(Vector2 data)
        {
            if (_crossSessionMemory)
            {
                _hookRelativePosition = data;
            }
            else
            {
                CalculateRelativePositions();
            }
            
            // Turns the relative position into screen coordinates for the hook.
            hookTransform.position = new Vector2(Screen.width * _hookRelativePosition.x, Screen.height * _hookRelativePosition.y);
        }

		protected override void OnPanelDragBegin(object sender, PointerEventData eventData)
        {
            // Remember position of hook at the beginning of dragging
            _dragging = true;
            _mousePositionOnStartDrag = Input.mousePosition;
            // Stores the panel's position, not the hook's; OnPanelDrag adds the mouse movement to
            // it.
            _hookPositionBeforeDrag = panel.PanelTransform.position;
        }

        protected override void UpdateHookPosition()
        {
            // Don't update hook if we are dragging
            if (_dragging) return;

            // Not computed until UpdatePanelPosition has placed the panel once, so the start
            // position is not overwritten from an unplaced panel.
            if (_previousPanelRectInitialized)
            {
                var panelRect = panel.PanelTransform.rect;

                // Inverse of UpdatePanelPosition. Example: screen 1000x600, panel 200x100 at (400,
                // 350) gives (0.5, 0.5); the hook goes to (500, 300) and UpdatePanelPosition puts
                // the panel back at (400, 350).
                _hookRelativePosition.y = (panel.PanelTransform.position.y - panelRect.height) / (Screen.height - panelRect.height);
                _hookRelativePosition.x = (panel.PanelTransform.position.x) / (Screen.width - panelRect.width);
            }
	        
            hookTransform.position = new Vector2(Screen.width * _hookRelativePosition.x, Screen.height * _hookRelativePosition.y);
        }
        
        protected override void UpdatePanelPosition()
        {
            var panelRect = panel.PanelTransform.rect;
            
            // With relative x 0 the panel sits at x 0, and with 1 it sits at screen width minus
            // panel width.
            panel.PanelTransform.position = new Vector2(hookTransform.position.x - panelRect.width * _hookRelativePosition.x,
                hookTransform.position.y + panelRect.height - panelRect.height * _hookRelativePosition.y);

            _previousPanelRect = new Rect(
                panel.PanelTransform.position.x,
                panel.PanelTransform.position.y,
                panelRect.width, panelRect.height);
            // After this flag is set, UpdateHookPosition keeps the relative position in step with
            // the panel.
            _previousPanelRectInitialized = true;
        }

        protected override void OnPanelDrag(object sender, PointerEventData eventData)
        {
            var panelRect = panel.PanelTransform.rect;
            var panelPivot = panel.PanelTransform.pivot;

            // Computed from the panel's current rect, before this frame's move.
            var snappingContainer = FindSnappingContainer();

            //place the panel where the mouse was pointing at panel when drag started 
            Vector3 targetPosition = _hookPositionBeforeDrag + (Input.mousePosition - _mousePositionOnStartDrag);
            
            // Constrain in screen
            targetPosition.x = FitOnScreenAxis(targetPosition.x, panelPivot.x, panelRect.width, Screen.width);
            // Clamped against the screen before snapping, so a snap can move it only toward
            // container edges.
            targetPosition.y = FitOnScreenAxis(targetPosition.y, panelPivot.y, panelRect.height, Screen.height);
            
            panelRect.x = targetPosition.x;
            panelRect.y = targetPosition.y;
            
            // Later checks override earlier ones. Example: SnapDistance 20, container x 0, target
            // x 12 gives x 0.
            if (panel.Snap)
            {
                //find if it is near any of the panel's sides
                if(Mathf.Abs(targetPosition.x + panelRect.width - snappingContainer.EndX()) <  SnapDistance)
                {
                    targetPosition.x = snappingContainer.EndX() - panelRect.width;
                }
                if(Mathf.Abs(targetPosition.x - snappingContainer.x) <  SnapDistance)
                {
                    targetPosition.x = snappingContainer.x;
                }
                if(Mathf.Abs(targetPosition.y - snappingContainer.EndY()) <  SnapDistance)
                {
                    targetPosition.y = snappingContainer.EndY();
                }
                if(Mathf.Abs(targetPosition.y - panelRect.height - snappingContainer.y) <  SnapDistance)
                {
                    targetPosition.y = snappingContainer.y + panelRect.height;
                }
            }
            
            // Same formula as UpdateHookPosition, so UpdatePanelPosition puts the panel back on
            // the snapped target.
            _hookRelativePosition.x = targetPosition.x / (Screen.width - panelRect.width);
            _hookRelativePosition.y = (targetPosition.y - panelRect.height) / (Screen.height - panelRect.height);

            hookTransform.position = new Vector2(Screen.width * _hookRelativePosition.x, Screen.height * _hookRelativePosition.y);
        }

        /// <summary>
        /// Starts from the full screen and moves each edge inward to other visible, snap-accepting
        /// panels that SnapsOn* place beyond this panel's matching edge and nearer than the current
        /// edge. The result is the free area the dragged panel snaps within.
        /// </summary>
        private Rect FindSnappingContainer()
        {
            var screenRect = new Rect(0, 0, Screen.width, Screen.height);
            var panelRect = panel.PanelTransform.GetWorldRect();
            
            foreach (var p in FloatingPanel.Panels)
            {
                // find what we're snapping to
                
                if (!p.IsVisible || !p.AcceptsSnapping || p == this.panel)
                {
                    continue;
                }
                
                // break up the target rect (screenRect), by other panels
                
                var otherRect = p.PanelTransform.GetWorldRect();
                
                if (panelRect.IntersectsY(otherRect) && SnapsOnXEnd(panelRect, otherRect, screenRect))
                {
                    // Snap on right side
                    screenRect.width = otherRect.x - screenRect.x;
                }
                
                if (panelRect.IntersectsX(otherRect) && SnapsOnYEnd(panelRect, otherRect, screenRect))
                {
                    // Snap on bottom side
                    screenRect.height = otherRect.y - screenRect.y;
                }

                if (panelRect.IntersectsY(otherRect) && SnapsOnX(panelRect, otherRect, screenRect))
                {
                    // Snap on left side
                    screenRect.width += screenRect.x - otherRect.EndX();
                    screenRect.x = otherRect.EndX();
                }


                if (panelRect.IntersectsX(otherRect) && SnapsOnY(panelRect, otherRect, screenRect))
                {
                    // Snap on the top side
                    screenRect.height += screenRect.y - otherRect.EndY();
                    screenRect.y = otherRect.EndY();
                }
            }

            return screenRect;
        }

        /// <summary>
        /// Example: with SnapLeak 3, one ending at 503 still counts for a candidate starting at
        /// 500, provided it is nearer than the current right edge.
        /// </summary>
        private static bool SnapsOnXEnd(Rect one, Rect candidate, Rect current) 
            => (one.EndX() <= candidate.x + SnapLeak) 
               && (Mathf.Abs(one.EndX() - candidate.x) < Mathf.Abs(one.EndX() - current.EndX()));

        private static bool SnapsOnX(Rect one, Rect candidate, Rect current) 
            => (one.x >= candidate.EndX() - SnapLeak) 
               && (Mathf.Abs(one.x - candidate.EndX()) < Mathf.Abs(one.x - current.x));
        
        private static bool SnapsOnYEnd(Rect one, Rect candidate, Rect current) 
            => (one.EndY() <= candidate.y + SnapLeak) 
               && (Mathf.Abs(one.EndY() - candidate.y) <= Mathf.Abs(one.EndY() - current.EndY()));

        private static bool SnapsOnY(Rect one, Rect candidate, Rect current) 
            => (one.y >= candidate.EndY() - SnapLeak) 
               && (Mathf.Abs(one.y - candidate.EndY()) < Mathf.Abs(one.y - current.y));


        /// <summary>
        /// Uses the hook position over the whole screen; once the panel has been placed,
        /// UpdateHookPosition replaces this with the panel-based formula on the next frame.
        /// </summary>
        private void CalculateRelativePositions()
        {
            // Percentages relative to the screen or whoa's using the panel
            _hookRelativePosition.x = hookTransform.position.x / Screen.width;
            _hookRelativePosition.y = hookTransform.position.y / Screen.height;
        }

        protected override void OnPanelDragEnd(object sender, PointerEventData eventData)
        {
            // Recomputed before _dragging is cleared, so the next UpdateHookPosition runs with the
            // drag result.
            CalculateRelativePositions();
            _dragging = false;
        }
    }
}
