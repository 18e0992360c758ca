/*
 * Leaves texture creation to callers: SetRenderTexture stores the given texture and targets the
 * preview camera at it, replacing any earlier one.
 */
using UnityEngine;

namespace Studio2.Scripts.Views.LibraryView.AssetVisualisation
{
    public class RenderTextureCameraWithInjectedRenderTexture : RenderTextureCameraBase
    {
        public void SetRenderTexture(RenderTexture renderTextureToSet)
        {
            renderTexture = renderTextureToSet;
            previewCamera.targetTexture = renderTextureToSet;
        }
    }
}
