using DorvaTix.Data;
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    public class CameraRenderTimeProfiler : BaseUnityProfilerRecorderTimeProfiler
    {
        public static int DEFAULT_SAMPLE_SIZE = 280;

        public CameraRenderTimeProfiler() : base(ProfilerCategory.Render, "Camera.Render", DEFAULT_SAMPLE_SIZE)
        { }
    }
}
