/*
 * Configures its count-profiler base with the Render category and the Vertices Count counter name.
 */
using DorvaTix.Data;
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    public class VerticesCountProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public VerticesCountProfiler() : base(ProfilerCategory.Render, "Vertices Count")
        { }
    }
}
