/*
 * Tells single from double left clicks on a UI element. The first left click fires onSingleClick
 * at once and starts a coroutine that adds frame time to that click's time; after 0.25 seconds
 * onDoubleClick fires only if exactly two clicks were counted, then the count resets.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.UI.MouseBehaviours
{
    public class DoubleClickUIBehaviour : MonoBehaviour, IPointerClickHandler
    {
        private int clickCount;
        private float clickTimeLimit = 0.25f;
        private float firstClickTime;

        private float currentTime;

        /// <summary>
        /// With the default limit this is 0.75 seconds, half a second past the detection window.
        /// </summary>
        public float waitForDoubleClickCheck => clickTimeLimit + 0.5f;

        public bool wasDoubleClicked { get; private set; }

        [SerializeField]
        public event EventHandler<PointerEventData> onSingleClick;
        [SerializeField]
        public event EventHandler<PointerEventData> onDoubleClick;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            clickCount++;

            // Later clicks in the window only raise the count, so a third click leaves it at 3 and
            // no double click fires.
            if (clickCount == 1)
            {
                wasDoubleClicked = false;

                onSingleClick?.Invoke(this, eventData);

                firstClickTime = eventData.clickTime;
                currentTime = firstClickTime;

                StartCoroutine(ClickRoutine(eventData));
            }
        }

        private IEnumerator ClickRoutine(PointerEventData eventData)
        {
            while (clickCount != 0)
            {
                yield return new WaitForEndOfFrame();
                currentTime += Time.deltaTime;
                // Example: click at 10.0 with 0.1 s frames gives 10.1, 10.2, 10.3, resolving on
                // the third frame.
                if (currentTime >= firstClickTime + clickTimeLimit)
                {
                    if (clickCount == 2)
                    {
                        wasDoubleClicked = true;
                        onDoubleClick?.Invoke(this, eventData);
                    }

                    clickCount = 0;
                }
            }
        }
    }
}
