/*
 * Time profiler that configures its base with the GC category and the GC.Collect marker, using a
 * sample size of 280 by default.
 */
using DorvaTix.Data;

namespace DorvaTix.Profilers
{
    public class GCCollectTimeProfiler : BaseUnityProfilerRecorderTimeProfiler
    {
        public static int DEFAULT_SAMPLE_SIZE = 280;

        public GCCollectTimeProfiler() : this(DEFAULT_SAMPLE_SIZE)
        { }

        public GCCollectTimeProfiler(int sampleSize) : base("GC", "GC.Collect", sampleSize)
        { }
    }
}
