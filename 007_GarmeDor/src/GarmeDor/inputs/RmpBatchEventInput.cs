/*
 * Sends several event records together, with shared distinct and client IDs.
 */
namespace GarmeDor.models.inputs {
    public class RmpBatchEventInput {
        public RmpMixpanelInput[] events { get; set; }
        public string distinct_id { get; set; }
        public string client_id { get; set; }
    }
}
