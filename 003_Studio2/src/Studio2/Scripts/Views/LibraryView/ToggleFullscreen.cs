/*
 * Animates this RectTransform between its normal stretched layout and a screen-sized rectangle.
 * ToggleFullScreen flips the state, shows the exit button only in fullscreen, and starts one
 * coroutine after stopping any running one, so two animations never overlap. Entering fullscreen
 * adds a Canvas with sorting override, plus a GraphicRaycaster so it still receives clicks, to
 * draw above other UI; leaving removes both once the animation ends. Start must run before the
 * first toggle, since it caches the RectTransform.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.LibraryView
{
    public class ToggleFullscreen : InjectableMonoBehaviour
    {
        private bool _isFullScreen;
        private RectTransform _rectTransform;
        private Coroutine _animation;

        [SerializeField] private RectTransform _exitFullscreenButton;

        /// <summary>
        /// The exit button starts hidden, matching the initial non-fullscreen state.
        /// </summary>
        private void Start()
        {
            _exitFullscreenButton.gameObject.SetActive(false);
            _rectTransform = UnityHelper.GetRectTransform(this);
        }

        public void ToggleFullScreen()
        {
            if (_animation != null)
            {
                StopCoroutine(_animation);
                _animation = null;
            }

            _isFullScreen = !_isFullScreen;

            _exitFullscreenButton.gameObject.SetActive(_isFullScreen);

            if (_isFullScreen)
            {
                // Both anchors at the bottom-left corner make sizeDelta equal to the real size, so
                // it can be animated to the screen size.
                _rectTransform.anchorMin = Vector2.zero;
                _rectTransform.anchorMax = Vector2.zero;
                
                Canvas canvas = gameObject.GetComponent<Canvas>();
                if (canvas == null)
                    canvas = gameObject.AddComponent<Canvas>();
                // Existing components are reused, so toggling again mid-animation does not add
                // duplicates.
                if (gameObject.GetComponent<GraphicRaycaster>() == null)
                    gameObject.AddComponent<GraphicRaycaster>();
        
                canvas.overrideSorting = true;
                // Override sorting with order 200 draws this above canvases with a lower sorting
                // order.
                canvas.sortingOrder = 200;

                _animation = StartCoroutine(AnimateFullScreen());
            }
            else
            {
                _rectTransform.anchorMin = Vector2.zero;
                _rectTransform.anchorMax = Vector2.one;
                
                _animation = StartCoroutine(AnimateNormalScreen());
            }
        }

        IEnumerator AnimateFullScreen()
        {
            do
            {
                // Each frame moves Time.deltaTime * 10 of the remaining distance: at 60 fps about
                // 17 %, so the approach slows as it nears the target.
                _rectTransform.position = Vector3.Lerp(_rectTransform.position, new Vector3(0, Screen.height), Time.deltaTime * 10f);
                _rectTransform.sizeDelta = Vector2.Lerp(_rectTransform.sizeDelta, new Vector2(Screen.width, Screen.height), Time.deltaTime * 10f);
                yield return null;
            }
            while (!(Vector3.Distance(_rectTransform.position, new Vector3(0, Screen.height)) < 50f));

            // The loop exits within 50 units of the target position (size is not checked), then
            // both values snap exactly.
            _rectTransform.position = new Vector3(0, Screen.height);
            _rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
        }

        IEnumerator AnimateNormalScreen()
        {
            do
            {
                // Zero offsets with the stretched anchors set in ToggleFullScreen fill the parent
                // exactly.
                _rectTransform.offsetMin = Vector2.Lerp(_rectTransform.offsetMin, Vector2.zero, Time.deltaTime * 10f);
                _rectTransform.offsetMax = Vector2.Lerp(_rectTransform.offsetMax, Vector2.zero, Time.deltaTime * 10f);
                
                yield return null; 
            }
            while (!(Vector2.Distance(_rectTransform.offsetMin, Vector2.zero) < 50f) || !(Vector2.Distance(_rectTransform.offsetMax, Vector2.zero) < 50f));
            
            // Vector3.zero converts implicitly to Vector2 here.
            _rectTransform.offsetMin = Vector3.zero;
            _rectTransform.offsetMax = Vector3.zero;
            
            // Removed only when the animation completes; a toggle mid-animation stops this
            // coroutine, so the components stay and are reused.
            Destroy(gameObject.GetComponent<GraphicRaycaster>());
            Destroy(gameObject.GetComponent<Canvas>());
        }
    }
}
