/*
 * Resize handle whose upper limit follows the timeline's total width, its pixels per second, and
 * the width of the rect on the opposite side. A minimum gap, given in seconds, is kept between the
 * two rects.
 */
using UnityEngine;

namespace Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.DragResizeBarLogic
{
    public class TimelineVisibleAreaRectResizeHandler : TimelineBarRectResizeHandlerBase
    {
        [SerializeField]
        private float offsetDifferenceInSeconds = .2f;
        [SerializeField]
        private RectTransform oppositeForegroundRect;

        private float totalWidth = 10000f;
        private float pps = 120f;
        public float offsetDifference = 100f;

        private void Start()
        {
            // Runs in Start, after the base Awake has set screen-based limits.
            minimumDimmensions = new Vector2(0, 20);
        }

        public override void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnDrag(eventData);
            // Recomputed on each drag step with the last stored width and rate. This runs after
            // base.OnDrag has raised its event, so listeners see the limit from the previous step.
            SetMaximumDimensions(totalWidth, pps);
        }

        public void SetMaximumDimensions(float width, float pixelsPerSecond)
        {
            totalWidth = width;
            pps = pixelsPerSecond;

            // Example: 120 px/s × 0.2 s gives a 24 px gap. With a width of 10000 and an opposite
            // rect 500 wide, max x = 10000 − 500 − 24 = 9476.
            offsetDifference = pps * offsetDifferenceInSeconds;
            maximumDimmensions = new Vector2(totalWidth - oppositeForegroundRect.rect.width - offsetDifference, 100);
        }
    }
}
