/*
 * Configures its count-profiler base with the Memory category and the Total Reserved Memory
 * counter name.
 */
using DorvaTix.Data;
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    public class TotalReservedMemoryProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public TotalReservedMemoryProfiler() : base(ProfilerCategory.Memory, "Total Reserved Memory")
        { }
    }
}
