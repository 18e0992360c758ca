/*
 * Writes the running count of generation-1 garbage collections as a sample on each Update.
 */
using DorvaTix.Data;
using System;

namespace DorvaTix.Profilers
{
    public class GCCollectGen1AmountProfiler : BaseOneValueCountProfiler<int>
    {
        public override void Dispose()
        { }

        public override void Update()
        {
            WriteNextSample(GC.CollectionCount(1));
        }
    }
}
