/*
 * Keeps running figures for a stream of long samples, each Update folding one sample into first,
 * last, minimum, maximum, count and mean.
 */
using System;

namespace DorvaTix.Profilers
{
    /// <summary>First, last, average, minimum and maximum of the samples given so far.</summary>
    public class SampleStatistics
    {
        public long start { get; private set; }
        public long end { get; private set; }
        public double avg { get; private set; }
        public long min { get; private set; }
        public long max { get; private set; }
        public long samples { get; private set; }

        public void Update(long sample)
        {
            if (samples == 0)
            {
                start = min = max = sample;
            }
            end = sample;
            min = Math.Min(min, sample);
            max = Math.Max(max, sample);
            samples++;
            // Incremental mean with no running sum: samples 4 then 10 give avg 0+4/1=4, then
            // 4+(10-4)/2=7.
            avg += (sample - avg) / samples;
        }
    }
}
