/*
 * Configures its count-profiler base with the Memory category and the GC Reserved Memory counter
 * name.
 */
using DorvaTix.Data;
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    public class GCReservedMemoryProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public GCReservedMemoryProfiler() : base(ProfilerCategory.Memory, "GC Reserved Memory")
        { }
    }
}
