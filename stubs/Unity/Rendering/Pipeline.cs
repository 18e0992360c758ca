// Stands in for UnityEngine.Rendering (OnDemandRendering, RenderPipelineManager, ScriptableRenderContext):
// settings are held, nothing is rendered, so the camera rendering events never fire.
using System;

namespace UnityEngine.Rendering
{
    public static class OnDemandRendering
    {
        public static int renderFrameInterval { get; set; } = 1;
    }

    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
#pragma warning disable CS0067 // nothing renders, so these never fire
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;
    }
}
