using DorvaTix.Data;
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    public class DrawCallsCountProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public DrawCallsCountProfiler() : base(ProfilerCategory.Render, "Draw Calls Count")
        { }
    }
}
