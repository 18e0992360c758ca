/*
 * Keeps a RenderTexture sized to this UI element and shows it in the assigned RawImage. Update
 * polls the rect every frame. When the width or height differs from the last seen size, it builds
 * a new texture, swaps it into the image, destroys the old one and raises
 * onNewRenderTextureInstanced so listeners can use the new texture.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    [RequireComponent(typeof(RawImage))]
    public class UiElementRenderTextureController : MonoBehaviour
    {
        private Vector2 previousSize;

        [Header("Component References")]
        [SerializeField]
        private RectTransform currentRectTransform;

        [SerializeField]
        private RawImage previewImage;
        
        public event EventHandler<RenderTexture> onNewRenderTextureInstanced;

        public RenderTexture renderTexture { get; private set; }

        private void Awake()
        {
            // Replaces any inspector-assigned rect with this object's own RectTransform.
            currentRectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            CheckIfRectTransformDimensionsHaveChanged();
        }

        public void GenerateNewRenderTexture()
        {
            // A zero-size rect makes no texture, but its size is still recorded, so it is not
            // retried until the size changes again.
            if (currentRectTransform.rect.width == 0
                || currentRectTransform.rect.height == 0)
                return;
            
            var previousRenderTexture = renderTexture;

            renderTexture = GenerateRenderTextureInRectSize(currentRectTransform);
            previewImage.texture = renderTexture;

            // The old texture is destroyed only after the image points at the new one.
            if(previousRenderTexture != null) Destroy(previousRenderTexture);

            onNewRenderTextureInstanced?.Invoke(this, renderTexture);
        }

        public void DestroyRenderTexture()
        {
            if (renderTexture != null) Destroy(renderTexture);
        }

        /// <summary>
        ///     Polling Mechanism
        /// </summary>
        private void CheckIfRectTransformDimensionsHaveChanged()
        {
            var rect = currentRectTransform.rect;

            // previousSize starts at zero, so the first frame with a non-zero rect triggers
            // generation.
            if (previousSize.x == rect.width && previousSize.y == rect.height) 
                return;

            previousSize = new Vector2(rect.width, rect.height);
            
            GenerateNewRenderTexture();
        }
        
        private RenderTexture GenerateRenderTextureInRectSize(RectTransform rectTransform)
        {
            var rect = rectTransform.rect;

            // Fractional sizes are truncated: a 200.7 by 100.4 rect gives a 200 by 100 ARGB32
            // texture with a 32-bit depth buffer.
            return new RenderTexture((int) rect.width , (int) rect.height,
                32, RenderTextureFormat.ARGB32);
        }
    }
}
