/*
 * Configures its count-profiler base with the Memory category and the System Used Memory counter
 * name.
 */
using DorvaTix.Data;
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    public class SystemUsedMemoryProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public SystemUsedMemoryProfiler() : base(ProfilerCategory.Memory, "System Used Memory")
        { }
    }
}
