using DorvaTix.Data;
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    public class BatchesCountProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
    {
        public BatchesCountProfiler() : base(ProfilerCategory.Render, "Batches Count")
        { }
    }
}
