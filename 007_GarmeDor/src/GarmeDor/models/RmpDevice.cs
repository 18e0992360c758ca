/*
 * Device registered to a user, with its id, name and a timestamp.
 */
using System;

namespace GarmeDor.models
{
    [Serializable]
    public class RmpDevice
    {
        public string device_id { get; set; }
        public string device_name { get; set; }
        public DateTime time_invoked { get; set; }
    }
}
