/*
 * Cycles a RawImage through a list of textures on a coroutine while the component is enabled,
 * waiting a fixed interval between frames. Awake turns the interval into one cached
 * WaitForSeconds, so later edits to timeBetweenFrames are not picked up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    public class MultipleImagesAnimationController : MonoBehaviour
    {
        [SerializeField] private RawImage rawImage;
        [SerializeField] private List<Texture> animationTextures;


        [Tooltip("This only affects the animation on the beginning of the script (changing in on runtime will not affect the animation")]
        [SerializeField] private int timeBetweenFrames = 2;
        
        private WaitForSeconds coroutineWaitingTime = new WaitForSeconds(2);
        
        
        
        private Coroutine cachedAnimationCoroutine = null;
        private int currentImage;
        
        private void Awake()
        {
            coroutineWaitingTime = new WaitForSeconds(timeBetweenFrames);
        }

        private void OnEnable()
        {
            StartAnimation();
        }

        private void OnDisable()
        {
          StopAnimation();
        }

        private void StartAnimation()
        {
            // Stopping first keeps just one cycling coroutine running when the component is
            // enabled again.
            StopAnimation();
            currentImage = 0;
            cachedAnimationCoroutine = StartCoroutine(AnimateImages());
        }
        

        
        private void StopAnimation()
        {
            if (cachedAnimationCoroutine == null)
            {
                return;
            }
            StopCoroutine(cachedAnimationCoroutine);
            cachedAnimationCoroutine = null;
        }

        private IEnumerator AnimateImages()
        {
            while (true)
            {
                // The index advances before the first assignment, so with three textures the shown
                // order is 1, 2, 0, 1 and so on. The list needs at least one entry for the modulo
                // to work.
                currentImage = (currentImage + 1) % animationTextures.Count;
                rawImage.texture = animationTextures[currentImage];
                yield return coroutineWaitingTime;
            }
        }
    }
}
