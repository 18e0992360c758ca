/*
 * Scheduled maintenance notice that implements IStatusEvent, like RmpIncident, with an extra
 * notify_at time alongside its start and end times.
 */
using GarmeDorUtil.Extensions;

namespace GarmeDor.models
{
    public class RmpMaintenance : IStatusEvent
    {
        public string id { get; set; }
        public string title { get; set; }
        public string message { get; set; }
        public int notify_at { get; set; }
        public int time_start { get; set; }
        public int time_end { get; set; }
        public int created_at { get; set; }
        public int last_modified { get; set; }
        public RmpOperation operation { get; set; }
    }
}
