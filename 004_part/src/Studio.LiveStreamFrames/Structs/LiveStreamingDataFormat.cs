using System.ComponentModel;

namespace Studio.LiveStreamFrames.Structs
{
    /// <summary>
    /// The formats a stream's frames are encoded in. The UI and the streamer name them differently: both
    /// spellings stand here with the same value.
    /// </summary>
    public enum LiveStreamingDataFormat
    {
        [Description("JSON v3 LZ4")] RJSON_3_0_LZ4 = 0,
        [Description("JSON v3")] RJSON_3_0 = 1,
        [Description("VMC")] VMC_PROTOCOL = 2,
        [Description("VRChat")] VRC_PROTOCOL = 3,
        [Description("JSON v4 LZ4")] RJSON_4_0_LZ4 = 4,
        [Description("JSON v4")] RJSON_4_0 = 5,

        [Description("JSON v3 LZ4")] JSON_V3_LZ4 = RJSON_3_0_LZ4,
        [Description("JSON v3")] JSON_V3 = RJSON_3_0,
        [Description("VMC")] VMC = VMC_PROTOCOL,
        [Description("VRChat")] VRChat = VRC_PROTOCOL,
        [Description("JSON v4 LZ4")] JSON_V4_LZ4 = RJSON_4_0_LZ4,
        [Description("JSON v4")] JSON_V4 = RJSON_4_0,
    }
}
