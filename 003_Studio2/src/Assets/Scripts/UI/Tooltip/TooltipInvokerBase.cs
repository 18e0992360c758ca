/*
 * Delays showing and hiding a tooltip around pointer hover, using coroutines that share IsHovering
 * and TooltipIsOn. Entering waits ShowDelay before asking the manager to show, then places the
 * tooltip at the mouse while hovering. Leaving waits HideDelay before hiding. Awake reads the
 * delays and the follow-mouse setting from TooltipsManager, so its instance must exist first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Studio2.Scripts.UI.Tooltip
{
    public class TooltipInvokerBase : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        protected bool IsHovering;
        protected bool TooltipIsOn;
        protected float ShowDelay;
        protected float HideDelay;
        private bool _followMouseOnHover;
        private float _timeSinceOnPointerEnter;
        private float _timeSinceOnPointerExit;
        private Vector2 _mousePosition = Vector2.zero;
        
        protected virtual void Awake()
        {
            ShowDelay = TooltipsManager.ShowDelay;
            HideDelay = TooltipsManager.HideDelay;
            _followMouseOnHover = TooltipsManager.FollowMouseOnHover;
        }

        /// <summary>
        /// Hides only a tooltip that this invoker showed, then clears both flags so that a later
        /// enter starts afresh.
        /// </summary>
        private void OnDisable()
        {
            if (TooltipIsOn)
            {
                RequestHideTooltip();
            }

            IsHovering = false;
            TooltipIsOn = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!IsHovering)
            {
                StartCoroutine(PointerEnterCoroutine());
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (IsHovering)
            {
                StartCoroutine(PointerExitCoroutine());
            }
        }

        protected virtual void RequestPlaceTooltip()
        {
            TooltipsManager.SetTooltipPosition(_mousePosition);
        }

        protected virtual bool RequestShowTooltip()
        {
            return TooltipsManager.ShowTooltip(this);
        }

        protected virtual void RequestHideTooltip()
        {
            TooltipsManager.HideTooltip(this);
        }

        private IEnumerator PointerEnterCoroutine()
        {
            _timeSinceOnPointerEnter = 0f;
            IsHovering = true;

            // With a ShowDelay of 0.5 at 60 fps, this loop runs for about 30 frames. Leaving
            // earlier clears IsHovering and ends the wait without showing.
            while (IsHovering && _timeSinceOnPointerEnter < ShowDelay)
            {
                _timeSinceOnPointerEnter += Time.deltaTime;
                yield return null;
            }

            // The TooltipIsOn guard matters on re-entry: leaving and re-entering within HideDelay
            // cancels the hide, and the tooltip that is still shown is not requested again. Hover
            // placement starts even if the show request returned false.
            if (IsHovering && !TooltipIsOn)
            {
                TooltipIsOn = RequestShowTooltip();
                StartCoroutine(PointerHoverCoroutine());
            }
        }
        
        private IEnumerator PointerExitCoroutine()
        {
            _timeSinceOnPointerExit = 0f;
            IsHovering = false;

            while (!IsHovering && _timeSinceOnPointerExit < HideDelay)
            {
                _timeSinceOnPointerExit += Time.deltaTime;
                yield return null;
            }

            if (!IsHovering)
            {
                RequestHideTooltip();
                TooltipIsOn = false;
            }
        }

        private IEnumerator PointerHoverCoroutine()
        {
            // The tooltip follows the mouse for the first three frames, so it lands at the current
            // pointer. After that it moves every frame only when follow-mouse is on.
            int initialPlacementCount = 3;
            
            while (IsHovering)
            {
                if (initialPlacementCount > 0 || _followMouseOnHover)
                {
                    _mousePosition = Input.mousePosition;
                    RequestPlaceTooltip();
                    initialPlacementCount--;
                }
                
                yield return null;
            }
        }
    }
}
