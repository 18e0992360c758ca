/*
 * Time profiler that configures its base with the Internal profiler category and the Main Thread
 * marker, using a sample size of 280 by default.
 */
using DorvaTix.Data;
using Unity.Profiling;

namespace DorvaTix.Profilers
{
    public class MainThreadTimeProfiler : BaseUnityProfilerRecorderTimeProfiler
    {
        public static int DEFAULT_SAMPLE_SIZE = 280;

        public MainThreadTimeProfiler() : this(DEFAULT_SAMPLE_SIZE)
        { }

        public MainThreadTimeProfiler(int sampleSize) : base(ProfilerCategory.Internal, "Main Thread", sampleSize)
        { }
    }
}
