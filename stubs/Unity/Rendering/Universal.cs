// Stands in for UnityEngine.Rendering.Universal's renderer data and features: the features hold whether
// they are active.
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    public class ScriptableRendererFeature : ScriptableObject
    {
        public bool isActive { get; private set; } = true;
        public void SetActive(bool active) => isActive = active;
    }

    public class ScriptableRendererData : ScriptableObject
    {
        public List<ScriptableRendererFeature> rendererFeatures { get; } = new List<ScriptableRendererFeature>();
    }

    public class UniversalRendererData : ScriptableRendererData { }
}
