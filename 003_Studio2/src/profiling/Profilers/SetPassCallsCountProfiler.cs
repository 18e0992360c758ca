/*
 * Configures its count-profiler base with the Render category and the SetPass Calls Count counter
 * name.
 */
using DorvaTix.Data;
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    public class SetPassCallsCountProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public SetPassCallsCountProfiler() : base(ProfilerCategory.Render, "SetPass Calls Count")
        { }
    }
}
