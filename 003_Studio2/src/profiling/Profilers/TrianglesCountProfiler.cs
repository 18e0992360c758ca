/*
 * Configures its count-profiler base with the Render category and the Triangles Count counter
 * name.
 */
using DorvaTix.Data;
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    public class TrianglesCountProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public TrianglesCountProfiler() : base(ProfilerCategory.Render, "Triangles Count")
        { }
    }
}
