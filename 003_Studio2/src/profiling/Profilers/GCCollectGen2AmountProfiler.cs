/*
 * Writes the running count of generation-2 garbage collections as a sample on each Update.
 */
using DorvaTix.Data;
using System;

namespace DorvaTix.Profilers
{
    public class GCCollectGen2AmountProfiler : BaseOneValueCountProfiler<int>
    {
        public override void Dispose()
        { }

        public override void Update()
        {
            WriteNextSample(GC.CollectionCount(2));
        }
    }
}
