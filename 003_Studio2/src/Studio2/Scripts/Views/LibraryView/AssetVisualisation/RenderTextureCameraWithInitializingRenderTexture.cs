/*
 * Creates its own 1024 by 1024 ARGB32 render texture with a 32-bit depth buffer in Awake and
 * points the preview camera at it.
 */
using UnityEngine;

namespace Studio2.Scripts.Views.LibraryView.AssetVisualisation
{
    public class RenderTextureCameraWithInitializingRenderTexture : RenderTextureCameraBase
    {
        public override void Awake()
        {
            base.Awake();
            renderTexture = new RenderTexture(1024, 1024, 32, RenderTextureFormat.ARGB32);
            previewCamera.targetTexture = renderTexture;
        }
    }
}
