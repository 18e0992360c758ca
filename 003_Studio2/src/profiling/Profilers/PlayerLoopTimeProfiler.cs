/*
 * Time profiler that configures its base with the PlayerLoop category and marker names, using a
 * sample size of 280 by default.
 */
using DorvaTix.Data;

namespace DorvaTix.Profilers
{
    public class PlayerLoopTimeProfiler : BaseUnityProfilerRecorderTimeProfiler
    {
        public static int DEFAULT_SAMPLE_SIZE = 280;

        public PlayerLoopTimeProfiler() : this(DEFAULT_SAMPLE_SIZE)
        { }

        public PlayerLoopTimeProfiler(int sampleSize) : base("PlayerLoop", "PlayerLoop", sampleSize)
        { }
    }
}
