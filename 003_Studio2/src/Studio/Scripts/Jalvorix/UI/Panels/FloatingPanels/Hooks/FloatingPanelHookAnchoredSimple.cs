/*
 * Remembers the hook's local position when the hook starts. On each hook update it can restore
 * that position (preferOriginalPosition) and then nudge the hook so that its world rectangle lies
 * inside the screen (withinView). Panel placement itself follows the anchored base class.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Serilog;

namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.Hooks
{
    public class FloatingPanelHookAnchoredSimple : FloatingPanelHookAnchored
    {
        public bool withinView;

        public bool preferOriginalPosition;

        public Vector3 _originalHookPosition;

        private Serilog.ILogger _logger;

        protected override void Awake()
        {
            base.Awake();

            _logger = Entities.Abstractions.Helper.Logger.GetLogger<FloatingPanelHookAnchoredSimple>().WithUnityContext(this);
        }

        protected override void HookStarted()
        {
            // Captured once at start; preferOriginalPosition uses it as the reset point.
            _originalHookPosition = hookTransform.localPosition;

            _logger.Information($"Hook original local position : {hookTransform.localPosition}");
        }

        protected override void UpdateHookPosition()
        {
            if (preferOriginalPosition)
            {
                // Restoring first means the within-view nudge starts from the original spot on
                // every update instead of compounding.
                hookTransform.localPosition = _originalHookPosition;
            }
 
            if (!withinView)
                return;
            // For example, with corners from (-30, 10) to (300, 500) on a 1920x1080 screen, the
            // offset is (30, 0). When the rect is larger than the screen on an axis, the top/right
            // check runs last and wins.
            var offset = Vector3.zero;
            var corners = new Vector3[4];
            hookTransform.GetWorldCorners(corners);
            var minCorners = BottomLeft(corners);
            if (minCorners.y < 0)
                offset.y = -minCorners.y;
            if (minCorners.x < 0)
                offset.x = -minCorners.x;
            var maxCorners = TopRight(corners);
            if (maxCorners.y > Screen.height)
                offset.y = Screen.height - maxCorners.y;
            if (maxCorners.x > Screen.width)
                offset.x = Screen.width - maxCorners.x;
            hookTransform.position += offset;
        }

        /// <summary>
        /// Unity's GetWorldCorners returns corners in the order bottom-left, top-left, top-right,
        /// bottom-right; these helpers name those indices.
        /// </summary>
        private static Vector3 BottomLeft(IReadOnlyList<Vector3> corners) => corners[0];

        private static Vector3 TopLeft(IReadOnlyList<Vector3> corners) => corners[1];

        private static Vector3 TopRight(IReadOnlyList<Vector3> corners) => corners[2];

        private static Vector3 BottomRight(IReadOnlyList<Vector3> corners) => corners[3];
    }
}
