/*
 * Shows one library tile's preview image and loading bar, and turns pointer input on the tile into
 * events for its owner. Hover enter and exit raise hover events only when allowHoverEvents is set.
 * Drags reported by the attached MouseClickDragBehaviour are passed on as drag start, camera-move
 * deltas and drag end, unless they use the right button. The owner drives the visuals:
 * StartFillingLoadingBar runs a timed fill coroutine until StopAndHideLoadingBar cancels it.
 * SetTextureToThumbnail swaps in a texture and fades it in only when no texture was set yet, the
 * group is fully transparent and the object is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Studio2.Scripts.UI.MouseBehaviours;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.LibraryView.AssetVisualisation
{
    public class LibraryTilePreviewView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private const int FADE_IN_DURATION_IN_MILLISECONDS = 500;

        public event EventHandler onHoverStarted;
        public event EventHandler onHoverStopped;
        public event EventHandler onTileDragStarted;
        public event EventHandler onTileDragEnded;
        public event EventHandler<Vector2> onMovePreviewCamera;

        [Header("Other References")]
        [SerializeField] private RawImage animatedPreviewImage;
        [SerializeField] private Image loadingFillerBar;
        [SerializeField] private CanvasGroup imageCanvasGroup;

        [SerializeField] private MouseClickDragBehaviour dragBehaviour;

        [Header("Debug Controls")]
        [SerializeField] private bool allowHoverEvents;

        /// <summary>
        /// Seconds the automatic fill takes to reach its end; the fill curve in
        /// AutomaticallyFillLoadingBar is scaled from this value.
        /// </summary>
        private float loadingBar99percentDuration = 2;
        /// <summary>
        /// Handle of the running fill coroutine, kept so that a restart or a stop can cancel it.
        /// </summary>
        private Coroutine loadingBarCoroutine;

        private void Awake()
        {
            // Starts the bar empty before any download begins.
            SetLoadingBarFillPercentage(0);
            dragBehaviour.onDragStarted += DragBehaviour_onDragStarted;
            dragBehaviour.onDrag += DragBehaviour_onDrag;
            dragBehaviour.onDragEnded += DragBehaviour_onDragEnded;
        }

        /// <summary>
        /// Removes the same three handlers that Awake added, so the drag behaviour keeps no
        /// handlers of a destroyed view.
        /// </summary>
        private void OnDestroy()
        {
            dragBehaviour.onDragStarted -= DragBehaviour_onDragStarted;
            dragBehaviour.onDrag -= DragBehaviour_onDrag;
            dragBehaviour.onDragEnded -= DragBehaviour_onDragEnded;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (allowHoverEvents)
            {
                onHoverStarted?.Invoke(this, EventArgs.Empty);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (allowHoverEvents)
            {
                // fullyExited is false when the pointer has only moved onto a child of this
                // object, so the hover lasts until the pointer really leaves the tile.
                if (!eventData.fullyExited)
                {
                    return;
                }
                onHoverStopped?.Invoke(this, EventArgs.Empty);
            }
        }

        public void StartFillingLoadingBar()
        {
            // Cancelling the previous run first means only one coroutine writes the fill amount.
            if (loadingBarCoroutine != null)
            {
                StopCoroutine(loadingBarCoroutine);
            }
            // StartCoroutine needs an active and enabled component, so an inactive tile simply
            // gets no fill.
            if (isActiveAndEnabled)
            {
                loadingBarCoroutine = StartCoroutine(AutomaticallyFillLoadingBar());
            }
        }

        public void StopAndHideLoadingBar()
        {
            if (loadingBarCoroutine != null)
            {
                StopCoroutine(loadingBarCoroutine);
            }
            SetLoadingBarFillPercentage(0);
            loadingFillerBar.gameObject.SetActive(false);
        }

        public void SetLoadingBarFillPercentage(float fillAmount)
        {
            fillAmount = Mathf.Clamp(fillAmount, 0, 1);
            // After clamping, a full value is shown as empty: 1.3 clamps to 1 and displays 0,
            // while 0.4 displays 0.4. Because of this the bar also reads empty on the last frame
            // of the automatic fill.
            loadingFillerBar.fillAmount = fillAmount == 1 ? 0 : fillAmount;
        }
        
        public void SetTextureToThumbnail(Texture staticPreviewTexture)
        {
            // A missing image or a missing texture leaves the current thumbnail and alpha
            // unchanged.
            if (animatedPreviewImage == null || staticPreviewTexture == null)
            {
                return;
            }

            // When a texture is replaced, the new one shows at full alpha at once. Only the first
            // texture on a hidden, active tile fades in, because a coroutine can't start on an
            // inactive object.
            if (animatedPreviewImage.texture != null)
            {
                imageCanvasGroup.alpha = 1;
            }
            else if (imageCanvasGroup.alpha == 0 && gameObject.activeInHierarchy)
            {
                FadeInCoroutine(imageCanvasGroup, FADE_IN_DURATION_IN_MILLISECONDS);
            }
            else
            {
                imageCanvasGroup.alpha = 1;
            }

            animatedPreviewImage.texture = staticPreviewTexture;
            animatedPreviewImage.color = Color.white;
        }

        private void FadeInCoroutine(CanvasGroup targetCanvasGroup, int durationInMilliseconds)
        {
            StartCoroutine(FadeIn(targetCanvasGroup, durationInMilliseconds));
        }

        private IEnumerator FadeIn(CanvasGroup targetCanvasGroup, int durationInMilliseconds)
        {
            if (durationInMilliseconds == 0)
            {
                targetCanvasGroup.alpha = 1;
                yield return null;
            }

            float durationInSeconds = durationInMilliseconds / 1000f;

            // Alpha rises linearly with elapsed frame time. With the 500 ms duration, 0.25 s in
            // gives alpha 0.5, and the loop ends once elapsed time passes 0.5 s.
            for (float i = 0; i <= durationInSeconds; i += Time.deltaTime)
            {
                if (i < 1)
                {
                    targetCanvasGroup.alpha = i / durationInSeconds;
                }
                else
                {
                    targetCanvasGroup.alpha = 1;
                }
                yield return null;
            }
        }
        
        /// <summary>
        /// Also true while the tile shows the live render texture from the renderer, not only a
        /// static snapshot.
        /// </summary>
        public bool IsThumbnailSet()
        {
            return animatedPreviewImage.texture != null;
        }

        private IEnumerator AutomaticallyFillLoadingBar()
        {
            const float timeAt99Percent = 0.7f;

            float timePassed = 0;

            while (timePassed < loadingBar99percentDuration)
            {
                // The first 70% of the duration fills linearly; with the 2 s default, 1.4 s brings
                // the bar to 70%.
                if (timePassed < timeAt99Percent * loadingBar99percentDuration)
                {
                    timePassed += Time.deltaTime;
                }
                else
                {
                    // Past that point, each frame's step is deltaTime divided by the time already
                    // spent beyond 1.4 s. At 1.5 s a 0.016 s frame adds 0.16 s, at 1.9 s it adds
                    // 0.032 s, and the loop ends once 2 s is reached.
                    timePassed += Time.deltaTime / (timePassed - loadingBar99percentDuration * timeAt99Percent);
                }

                SetLoadingBarFillPercentage(timePassed / loadingBar99percentDuration);

                yield return null;
            }
        }

        /// <summary>
        /// All three drag handlers ignore right-button drags. Start and end pass the drag behaviour
        /// on as sender, while the move event sends this view together with the pointer's screen
        /// delta.
        /// </summary>
        private void DragBehaviour_onDragStarted(object sender, PointerEventData pointerEventData)
        {
            if (pointerEventData.button == PointerEventData.InputButton.Right)
            {
                return;
            }

            onTileDragStarted?.Invoke(sender, EventArgs.Empty);
        }

        private void DragBehaviour_onDrag(object sender, PointerEventData pointerEventData)
        {
            if (pointerEventData.button == PointerEventData.InputButton.Right)
            {
                return;
            }

            onMovePreviewCamera?.Invoke(this, pointerEventData.delta);
        }

        private void DragBehaviour_onDragEnded(object sender, PointerEventData pointerEventData)
        {
            if (pointerEventData.button == PointerEventData.InputButton.Right)
            {
                return;
            }

            onTileDragEnded?.Invoke(sender, EventArgs.Empty);
        }
    }
}
