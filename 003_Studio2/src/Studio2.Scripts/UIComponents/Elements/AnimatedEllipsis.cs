/*
 * Cycles a text property through one, two and three dots every half second on a coroutine while
 * the component is enabled. After each step it calls the inherited RaiseOnValueChanged. The
 * coroutine starts on enable and stops on disable.
 */
namespace Assets.Studio2.Scripts.UI
{
    using System.Collections;
    using UnityEngine;

    public class AnimatedEllipsis : SerializedPropertyBase
    {
        /// <summary>
        /// The speed at which the loading ellipses change
        /// </summary>
        private const float ELLIPSES_ANIMATION_FREQUENCY_IN_SECONDS = 0.5f;

        private readonly string[] _ellipseStrings = new[] { ".", "..", "..." };
        /// <summary>
        /// One cached wait object is yielded on every loop iteration rather than a new one being
        /// made per step.
        /// </summary>
        private readonly WaitForSeconds _ellipsesCoroutineAwaiter = new WaitForSeconds(ELLIPSES_ANIMATION_FREQUENCY_IN_SECONDS);

        private Coroutine _ellipsesAnimationCoroutine;

        public string EllipsesText { get; private set; }


        private void OnEnable()
        {
            // Stopping any earlier coroutine first keeps only one animation running when the
            // component is enabled again.
            if (_ellipsesAnimationCoroutine != null)
            {
                StopCoroutine(_ellipsesAnimationCoroutine);
            }
            if (gameObject.activeInHierarchy)
            {
                _ellipsesAnimationCoroutine = StartCoroutine(AnimateTitleTextEllipses());
            }
        }

        private void OnDisable()
        {
            if (_ellipsesAnimationCoroutine != null)
            {
                StopCoroutine(_ellipsesAnimationCoroutine);
            }
        }

        private IEnumerator AnimateTitleTextEllipses()
        {
            int counter = 0;

            while (true)
            {
                EllipsesText = _ellipseStrings[counter];
                // Wraps the index modulo the array length, giving 0, 1, 2, then back to 0.
                counter = (counter + 1) % _ellipseStrings.Length;
                RaiseOnValueChanged();
                yield return _ellipsesCoroutineAwaiter;
            }
        }
    }
}
