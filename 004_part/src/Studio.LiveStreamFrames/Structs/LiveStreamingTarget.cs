/*
 * Lists the applications a stream can target, each with a Description attribute that gives its
 * display name. Members take implicit values from 0 in declaration order, so UNKNOWN is 0, and
 * inserting or reordering members renumbers every later one.
 */
using System.ComponentModel;

namespace Studio.LiveStreamFrames.Structs
{
    /// <summary>
    /// The applications Studio streams to.
    /// </summary>
    public enum LiveStreamingTarget
    {
        [Description("Unknown")] UNKNOWN,
        [Description("Unreal Engine 5")] UNREAL_ENGINE_5,
        [Description("Jalvorix JSON v4 (binary codec only)")] RJSON_4_BinaryCodec_Only,
        [Description("Jalvorix JSON v4")] RJSON_4,
        [Description("Blender")] BLENDER_2_80_ADDON,
        [Description("MotionBuilder")] MOTION_BUILDER,
        [Description("Maya")] MAYA,
        [Description("Unity")] UNITY,
        [Description("Source")] SOURCE,
        [Description("3ds Max")] TD_MAX,
        [Description("Custom")] CUSTOM,
        [Description("Cinema 4D")] CINEMA_4D,
        [Description("Collection of plugins")] COLLECTION_OF_PLUGINS,
        [Description("TouchDesigner")] TOUCH_DESIGNER,
        [Description("Command API")] COMMAND_API,
    }
}
