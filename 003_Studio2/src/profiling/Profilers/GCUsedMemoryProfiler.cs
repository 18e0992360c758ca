/*
 * Configures its count-profiler base with the Memory category and the GC Used Memory counter name.
 */
using DorvaTix.Data;
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    public class GCUsedMemoryProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public GCUsedMemoryProfiler() : base(ProfilerCategory.Memory, "GC Used Memory")
        { }
    }
}
