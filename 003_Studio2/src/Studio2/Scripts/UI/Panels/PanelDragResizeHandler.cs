/*
 * Lets the user drag a handle on one edge of a panel to resize it through its LayoutElement. Start
 * creates the handle from a shared prefab, anchors it along the chosen edge and stores the current
 * minimum size on that axis as sizeExpanded. The drag callbacks take BaseEventData and pass each
 * pointer delta to Resize. Resize lets the panel grow only when a flexible sibling, cached in
 * Awake, has room to give, clamps the result to the limiters, and then writes the minimum and
 * preferred size to its own layout element and to any extra layout elements. sizeExpanded is the
 * shared state: the target size, and the value reported by onDragEnd.
 */
using UnityEngine;
using Studio.Scripts.Jalvorix.UI;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI
{
    public class PanelDragResizeHandler : MonoBehaviour
    {
        /// <summary>
        /// TOP and BOTTOM resize the height and LEFT and RIGHT resize the width, and the edge also
        /// fixes the sign of the pointer delta in Resize.
        /// </summary>
        public HandlePosition handlePosition;

        [Header("Extra Layout Element Handle")]
        [Tooltip("If you need to pass these values to an extra layout handler, otherwise leave null")]
        public LayoutElement[] extraLayoutElementArray = null;

        /// <summary>
        /// Added to sizeExpanded for every extra element, so a size of 300 with an offset of -10
        /// gives those elements 290.
        /// </summary>
        [Header("Extra Layout Element Pixel Offset")]
        [Tooltip("If you need to give a pixel offset to the pixels applied to the extra layout element. You can use negative and positive values")]
        public float extraLyoutElementOffset;
        
        [SerializeField]
        private string panelId = "";

        /// <summary>
        /// All four limiters are compared against sizeExpanded after each resize step. The width
        /// pair applies only to LEFT and RIGHT handles, the height pair only to TOP and BOTTOM.
        /// </summary>
        [Header("Width Limiters")] public int maxWidthPreferred = 700;

        public int minWidthPreferred = 200;

        [Header("Height Limiters")] public int maxHeightPreferred = 700;

        public int minHeightPreferred = 5;

        /// <summary>
        /// Current expanded size on the resized axis, in layout units. It is seeded in Start from
        /// the layout element's minimum size and then rewritten by Resize and Collapse.
        /// </summary>
        private float sizeExpanded;
        /// <summary>
        /// Serves both as the handle's thickness in Start and as half of the 10-unit floor in
        /// Resize.
        /// </summary>
        private readonly float sizeCollapsed = 5f;

        /// <summary>
        /// While this is false, Resize ignores every delta. Only Collapse and Expand change it.
        /// </summary>
        public bool isExpanded { get; private set; } = true;

        /// <summary>
        /// Start looks this up on the same object only if it is still null. It must exist, because
        /// Start reads its minHeight or minWidth.
        /// </summary>
        private LayoutElement layoutElement;
        /// <summary>
        /// Read from StudioUIManager.config each time it is accessed.
        /// </summary>
        private GameObject handlePrefab => StudioUIManager.config.resizeHandlePrefab.Value;

        /// <summary>
        /// Filled once in Awake, so siblings added to the parent later are never consulted by
        /// CheckPanelCanExpand.
        /// </summary>
        List<SiblingLayoutElementData> siblingLayoutElements = new List<SiblingLayoutElementData>();
        private float dragDeltaCummulative;

        /// <summary>
        /// True between OnDragBegin and OnDragEnd.
        /// </summary>
        public bool isDragging;

        public EventHandler onDragBegin;
        /// <summary>
        /// Carries sizeExpanded at the end of the drag.
        /// </summary>
        public EventHandler<float> onDragEnd;

        /// <summary>
        /// Needs a parent transform, because CacheSiblingLayoutElements reads parent.childCount
        /// without a null check.
        /// </summary>
        private void Awake()
        {
            CacheSiblingLayoutElements();
        }

        void Start()
        {
            // Assign this layout element from the parent
            if (layoutElement == null)
            {
                layoutElement = GetComponent<LayoutElement>();
            }

            // Instantiate the resize handle
            var handle = Instantiate(handlePrefab, transform);

            // Make sure the handle is the last sibling to always appear on top
            handle.transform.SetAsLastSibling();

            // Get the rect transform of the handle
            var handleRect = handle.transform.GetRectTransform();

            // Determine the handle pivot
            switch (handlePosition)
            {
                // With both anchors on the top edge and a centred pivot, the 5-unit strip
                // stretches across the full width of the panel. BOTTOM mirrors this on the lower
                // edge.
                case HandlePosition.TOP:
                    handleRect.pivot = new Vector2(0.5f, 0.5f);
                    handleRect.sizeDelta = new Vector2(0f, sizeCollapsed);
                    handleRect.anchorMin = new Vector2(0f, 1f);
                    handleRect.anchorMax = new Vector2(1f, 1f);
                    break;

                case HandlePosition.BOTTOM:
                    handleRect.pivot = new Vector2(0.5f, 0.5f);
                    handleRect.sizeDelta = new Vector2(0f, sizeCollapsed);
                    handleRect.anchorMin = new Vector2(0f, 0f);
                    handleRect.anchorMax = new Vector2(1f, 0f);
                    break;

                // LEFT and RIGHT swap the axes: the anchors run the full height on one vertical
                // edge and the strip is 5 units wide.
                case HandlePosition.LEFT:
                    handleRect.pivot = new Vector2(0.5f, 0.5f);
                    handleRect.sizeDelta = new Vector2(sizeCollapsed, 0f);
                    handleRect.anchorMin = new Vector2(0f, 0f);
                    handleRect.anchorMax = new Vector2(0f, 1f);
                    break;

                case HandlePosition.RIGHT:
                    handleRect.pivot = new Vector2(0.5f, 0.5f);
                    handleRect.sizeDelta = new Vector2(sizeCollapsed, 0f);
                    handleRect.anchorMin = new Vector2(1f, 0f);
                    handleRect.anchorMax = new Vector2(1f, 1f);
                    break;
            }

            if (panelId == "")
            {
                panelId = gameObject.name; // first time init, panels are identified by their names
            }

            // Cache expanded size
            if (handlePosition == HandlePosition.TOP || handlePosition == HandlePosition.BOTTOM)
            {
                // The minimum size, not the preferred one, is taken as the starting expanded size.
                sizeExpanded = layoutElement.minHeight;
            }
            else
            {
                sizeExpanded = layoutElement.minWidth;
            }
        }

        /// <summary>
        /// Resets the accumulated drag distance before each drag and raises onDragBegin with
        /// EventArgs.Empty.
        /// </summary>
        public void OnDragBegin(object caller, BaseEventData baseEventData)
        {
            dragDeltaCummulative = 0f;
            isDragging = true;
            onDragBegin?.Invoke(this, EventArgs.Empty);
        }

        public void OnDrag(object caller, BaseEventData baseEventData)
        {
            // The event data must be PointerEventData, otherwise the cast throws
            // InvalidCastException.
            PointerEventData pointerEventData = (PointerEventData)baseEventData;
            // The whole delta is dropped, not clamped, while the pointer is off screen. Because
            // the comparisons are strict, a position of exactly x = 0 or x = Screen.width also
            // counts as outside.
            if (!IsMouseInScreenBounds(pointerEventData.position))
            {
                return;
            }

            var mouseDelta = pointerEventData.delta;
            // Adds up the distance moved in pixels, whatever the direction.
            dragDeltaCummulative += Mathf.Abs(mouseDelta.magnitude);

            Resize(mouseDelta);
        }

        public void OnDragEnd(object caller, BaseEventData baseEventData)
        {
            isDragging = false;
            // After each Resize, sizeExpanded matches the size last written, because out-of-range
            // values are clamped back by SynchronizeLimiters.
            onDragEnd?.Invoke(this, sizeExpanded);
        }

        #region Private methods

        /// <summary>
        /// Restores the layout size to the cached expanded one
        /// </summary>
        private void Expand()
        {
            // Writes both min and preferred so the layout group cannot give the panel more or less
            // than the stored size.
            if (handlePosition == HandlePosition.TOP || handlePosition == HandlePosition.BOTTOM)
            {
                layoutElement.minHeight = sizeExpanded;
                layoutElement.preferredHeight = sizeExpanded;
            }
            else
            {
                layoutElement.minWidth = sizeExpanded;
                layoutElement.preferredWidth = sizeExpanded;
            }

            isExpanded = true;
        }

        /// <summary>
        /// This does not destroy anything, just pinches the layout collapsing any size
        /// </summary>
        private void Collapse()
        {
            if (handlePosition == HandlePosition.TOP || handlePosition == HandlePosition.BOTTOM)
            {
                // Stores the current minimum size before shrinking, so a later Expand restores
                // exactly this value.
                sizeExpanded = layoutElement.minHeight;
                layoutElement.minHeight = sizeCollapsed;
                layoutElement.preferredHeight = sizeCollapsed;
            }
            else
            {
                sizeExpanded = layoutElement.minWidth;
                layoutElement.minWidth = sizeCollapsed;
                layoutElement.preferredWidth = sizeCollapsed;
            }

            isExpanded = false;
        }

        /// <summary>
        /// Resizes layout element based on a mouse delta
        /// </summary>
        /// <param name="mouseDelta">Mouse delta movement</param>
        public void Resize(Vector2 mouseDelta)
        {
            // A collapsed panel does not react to dragging at all.
            if (isExpanded)
            {
                var newSize = sizeExpanded;
                // Screen-pixel deltas are divided by the UI scale factor to get layout units. The
                // sign makes the panel grow when the handle moves away from it. For example, a
                // RIGHT handle with delta.x = 20 at scale 2 adds 10.
                switch (handlePosition)
                {
                    case HandlePosition.TOP:
                        newSize += (mouseDelta.y / UIScaler.instance.scaleFactor.Value);
                        break;
                    case HandlePosition.BOTTOM:
                        newSize += (-mouseDelta.y / UIScaler.instance.scaleFactor.Value);
                        break;
                    case HandlePosition.LEFT:
                        newSize += (-mouseDelta.x / UIScaler.instance.scaleFactor.Value);
                        break;
                    case HandlePosition.RIGHT:
                        newSize += (mouseDelta.x / UIScaler.instance.scaleFactor.Value);
                        break;
                }

                // The panel is never made smaller than 10 units, twice the handle thickness,
                // before the limiters are applied.
                newSize = Mathf.Max(2 * sizeCollapsed, newSize);
                
                // Both axes follow the same rule: shrinking is always accepted, but growing needs
                // CheckPanelCanExpand to find room. A refused growth step is discarded, not
                // carried over to the next drag event.
                if (handlePosition is HandlePosition.TOP or HandlePosition.BOTTOM)
                {
                    if (newSize > sizeExpanded)
                    {
                        // Example: sizeExpanded 300 and newSize 310 ask for 10. A flexible sibling
                        // 200 wide with minWidth 150 leaves 190 > 150, so 310 is accepted.
                        sizeExpanded = CheckPanelCanExpand(newSize - sizeExpanded) ? newSize : sizeExpanded;
                    }
                    else
                    {
                        sizeExpanded = newSize;
                    }
                }
                else
                {
                    if (newSize > sizeExpanded)
                    {
                        sizeExpanded = CheckPanelCanExpand(newSize - sizeExpanded) ? newSize : sizeExpanded;
                    }
                    else
                    {
                        sizeExpanded = newSize;
                    }
                }

                // Within the limiters, the new size is written directly. Otherwise
                // SynchronizeLimiters clamps it first, so a maxHeightPreferred of 700 turns 720
                // into 700.
                if (handlePosition is HandlePosition.TOP or HandlePosition.BOTTOM)
                {
                    if (IsWithinHeightLimiters())
                    {
                        layoutElement.minHeight = sizeExpanded;
                        layoutElement.preferredHeight = sizeExpanded;
                        if (extraLayoutElementArray != null)
                        {
                            foreach (var extraLayoutElement in extraLayoutElementArray)
                            {
                                extraLayoutElement.minHeight = sizeExpanded + extraLyoutElementOffset;
                                extraLayoutElement.preferredHeight = sizeExpanded + extraLyoutElementOffset;
                            }
                        }
                    }
                    else
                    {
                        SynchronizeLimiters(Direction.HEIGHT);
                    }
                }
                else
                {
                    if (IsWithinWidthLimiters())
                    {
                        layoutElement.minWidth = sizeExpanded;
                        layoutElement.preferredWidth = sizeExpanded;
                        if (extraLayoutElementArray != null)
                        {
                            foreach (var extraLayoutElement in extraLayoutElementArray)
                            {
                                extraLayoutElement.minWidth = sizeExpanded + extraLyoutElementOffset;
                                extraLayoutElement.preferredWidth = sizeExpanded + extraLyoutElementOffset;
                            }
                        }
                    }
                    else
                    {
                        SynchronizeLimiters(Direction.WIDTH);
                    }

                    // Only width changes call FireResizing3dViewport, always with false. Height
                    // changes do not call it.
                    StudioUIManager.FireResizing3dViewport(false);
                }
            }
        }

        /// <summary>
        /// True only when the pointer is strictly inside the screen rectangle.
        /// </summary>
        private bool IsMouseInScreenBounds(Vector2 mousePosition)
        {
            return (mousePosition.x > 0f && mousePosition.x < Screen.width && mousePosition.y > 0f &&
                    mousePosition.y < Screen.height);
        }

        private void CacheSiblingLayoutElements()
        {
            // A panel that is its parent's only child has no siblings to cache, so every attempt
            // to grow is later refused.
            var siblingCount = transform.parent.childCount;
            if (siblingCount == 1)
            {
                return;
            }

            for (int i = 0; i < siblingCount; i++)
            {
                var sibling = transform.parent.GetChild(i);
                var siblingRectTransform = sibling.GetComponent<RectTransform>();
                var siblingLayout = sibling.GetRectTransform().GetComponent<LayoutElement>();
                // Skips this panel itself and any sibling without a LayoutElement.
                if (siblingLayout != null && sibling != transform)
                {
                    siblingLayoutElements.Add(new SiblingLayoutElementData(siblingRectTransform, siblingLayout));
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one qualifying sibling can give up sizeDelta. With no qualifying
        /// sibling it returns false, so such a panel can only shrink by dragging.
        /// </summary>
        private bool CheckPanelCanExpand(float sizeDelta)
        {
            foreach (SiblingLayoutElementData siblingData in siblingLayoutElements)
            {
                if (handlePosition is HandlePosition.TOP or HandlePosition.BOTTOM)
                {
                    // Only siblings whose flexible size on this axis is approximately 1 are
                    // considered. A value of 0, 0.5 or 2 excludes the sibling.
                    if (!Mathf.Approximately(siblingData.layoutElement.flexibleHeight, 1f))
                    {
                        continue;
                    }

                    // Uses the sibling's rect from the last layout pass, and requires strictly
                    // more than its minimum afterwards. A sibling 160 high with minHeight 150 can
                    // give 9 but not 10.
                    if (siblingData.rectTransform.rect.height - sizeDelta > siblingData.layoutElement.minHeight)
                    {
                        return true;
                    }
                }
                else
                {
                    if (!Mathf.Approximately(siblingData.layoutElement.flexibleWidth, 1f))
                    {
                        continue;
                    }

                    if (siblingData.rectTransform.rect.width - sizeDelta > siblingData.layoutElement.minWidth)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Check if assigned new sizeExpanded is within width limiters
        /// </summary>
        /// <returns></returns>
        private bool IsWithinWidthLimiters()
        {
            // The bounds are inclusive, so a size exactly equal to maxWidthPreferred or
            // minWidthPreferred passes.
            if (sizeExpanded > this.maxWidthPreferred || sizeExpanded < this.minWidthPreferred)
                return false;

            return true;
        }

        /// <summary>
        /// Check if assigned new sizeExpanded is within height limiters
        /// </summary>
        /// <returns></returns>
        private bool IsWithinHeightLimiters()
        {
            if (sizeExpanded > this.maxHeightPreferred || sizeExpanded < this.minHeightPreferred)
                return false;

            return true;
        }

        /// <summary>
        /// Clamps sizeExpanded in place, checking the maximum first and then the minimum, and
        /// writes the clamped value to the same targets as Resize. The stored size therefore never
        /// stays outside the limiters.
        /// </summary>
        private void SynchronizeLimiters(Direction direction)
        {
            if ((direction == Direction.WIDTH))
            {
                if (sizeExpanded > this.maxWidthPreferred)
                    sizeExpanded = this.maxWidthPreferred;

                if (sizeExpanded < this.minWidthPreferred)
                    sizeExpanded = this.minWidthPreferred;

                layoutElement.minWidth = sizeExpanded;
                layoutElement.preferredWidth = sizeExpanded;
                if (extraLayoutElementArray != null)
                {
                    foreach (var extraLayoutElement in extraLayoutElementArray)
                    {
                        extraLayoutElement.minWidth = sizeExpanded + extraLyoutElementOffset;
                        extraLayoutElement.preferredWidth = sizeExpanded + extraLyoutElementOffset;
                    }
                }
            }

            if (direction == Direction.HEIGHT)
            {
                if (sizeExpanded > this.maxHeightPreferred)
                    sizeExpanded = this.maxHeightPreferred;

                if (sizeExpanded < this.minHeightPreferred)
                    sizeExpanded = this.minHeightPreferred;

                layoutElement.minHeight = sizeExpanded;
                layoutElement.preferredHeight = sizeExpanded;
                if (extraLayoutElementArray != null)
                {
                    foreach (var extraLayoutElement in extraLayoutElementArray)
                    {
                        extraLayoutElement.minHeight = sizeExpanded + extraLyoutElementOffset;
                        extraLayoutElement.preferredHeight = sizeExpanded + extraLyoutElementOffset;
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a sibling's live rect size with its LayoutElement settings, so CheckPanelCanExpand
        /// can compare current size against minimum and flexible values.
        /// </summary>
        struct SiblingLayoutElementData
        {
            public RectTransform rectTransform;
            public LayoutElement layoutElement;

            public SiblingLayoutElementData(RectTransform rectTransform, LayoutElement layoutElement)
            {
                this.rectTransform = rectTransform;
                this.layoutElement = layoutElement;
            }
        }

        #endregion
    }
}
