/*
 * Count profiler for Total Used Memory that also passes every new sample to each open period
 * statistic. StartNewCollection returns a fresh SampleStatistics that receives every later sample
 * until EndCollection removes it, and several collections can be open at once.
 */
using DorvaTix.Data;
using System.Collections.Generic;
using Unity.Profiling;

namespace DorvaTix.Profilers
{ 
   public class TotalUsedMemoryProfiler : BaseUnityProfilerRecorderOneValueCountProfiler
   {
        List<SampleStatistics> periodStatistics = new List<SampleStatistics>();

        public TotalUsedMemoryProfiler() : base(ProfilerCategory.Memory, "Total Used Memory")
        { }

        protected override void WriteNextSample(long sample)
        {
            base.WriteNextSample(sample);
            for(int i=0;i< periodStatistics.Count; i++)
            {
                // A collection receives only the samples written after it was started.
                periodStatistics[i].Update(sample);
            }
        }

        public SampleStatistics StartNewCollection()
        {
            var periodStatistic = new SampleStatistics();
            periodStatistics.Add(periodStatistic);
            return periodStatistic;
        }

        public void EndCollection(SampleStatistics periodStatistic)
        {
            // Ending an unknown or already ended collection has no effect, because List.Remove
            // just returns false.
            periodStatistics.Remove(periodStatistic);
        }
    }
}
