/*
 * Sizes a container's height to fit its children up to a maximum count. The container grows with a
 * few items and stops growing past the limit. It recalculates on Awake, on every enable, and on
 * demand, with an option to defer the update to the end of the frame.
 */
namespace Assets.Studio2.Scripts.UI
{
    using System.Collections;
    using UnityEngine;

    public class DynamicParentHeightManager : MonoBehaviour
    {
        [Header("References")]
        public RectTransform container;
        public RectTransform childrenParent;

        [Header("Max children to show from scroller")]
        public int maxChildrenToShow = 3;

        [Header("Height of the child")]
        public int childHeight = 32;

        [Header("Extra custom Height")]
        public int extraHeight;

        private readonly WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

        private void Awake()
        {
            UpdateScrollerHeight();
        }

        private void OnEnable()
        {
            UpdateScrollerHeight();
        }

        /// <summary>
        /// Use this instead of the UpdateScrollerHeight if the call is supposed to be done
        /// on the same frame as children are created or deleted
        /// </summary>
        public void UpdateScrollerHeightAfterEndOfFrame()
        {
            // StartCoroutine needs this GameObject to be active.
            StartCoroutine(UpdateScrollerHeightAfterEndOfFrameCoroutine());
        }

        private IEnumerator UpdateScrollerHeightAfterEndOfFrameCoroutine()
        {
            yield return waitForEndOfFrame;
            UpdateScrollerHeight();
        }

        public void UpdateScrollerHeight()
        {
            // childCount includes inactive children.
            int totalChildren = childrenParent.childCount;

            int desiredHeight;

            // Height is min(children, maxChildrenToShow) * childHeight + extraHeight. With a limit
            // of 3, 32-pixel rows and 8 extra, five children give 104 and two give 72.
            if (totalChildren > maxChildrenToShow)
            {
                desiredHeight = (maxChildrenToShow * childHeight) + extraHeight;
            }
            else
            {
                desiredHeight = (totalChildren * childHeight) + extraHeight;
            }

            // Only the height changes, and the width is kept.
            container.sizeDelta = new Vector2(container.sizeDelta.x, desiredHeight);
        }
    }
}
