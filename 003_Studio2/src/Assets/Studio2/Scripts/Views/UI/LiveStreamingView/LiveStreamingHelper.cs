/*
 * Answers, for each live-stream target, which kinds of capture data it accepts. Each Supports
 * method checks one kind, and the full-frame targets get hands, face and retargeting through the
 * shared TakesFullFrame switch.
 */
using Studio.LiveStreamFrames.Structs;

namespace Assets.Studio2.Scripts.Views.UI.LiveStreamingView
{
    /// <summary>Which kinds of capture data each live-stream target's plugin takes.</summary>
    public static class LiveStreamingHelper
    {
        /// <summary>Targets that read the full Jalvorix JSON frame: body, hands, face and retargeted characters.</summary>
        private static bool TakesFullFrame(LiveStreamingTarget target) => target switch
        {
            LiveStreamingTarget.UNREAL_ENGINE_5 => true,
            LiveStreamingTarget.RJSON_4 => true,
            LiveStreamingTarget.RJSON_4_BinaryCodec_Only => true,
            LiveStreamingTarget.UNITY => true,
            LiveStreamingTarget.CUSTOM => true,
            LiveStreamingTarget.COLLECTION_OF_PLUGINS => true,
            _ => false,
        };

        /// <summary>
        /// Body data is the baseline: every target except UNKNOWN and COMMAND_API takes it,
        /// including targets that no switch below lists.
        /// </summary>
        public static bool SupportsBodyData(LiveStreamingTarget target) =>
            target != LiveStreamingTarget.UNKNOWN && target != LiveStreamingTarget.COMMAND_API;

        /// <summary>
        /// Full-frame targets first, then the plugins that take hand data without the full frame;
        /// any other target returns false.
        /// </summary>
        public static bool SupportsHandData(LiveStreamingTarget target) => TakesFullFrame(target) || target switch
        {
            LiveStreamingTarget.BLENDER_2_80_ADDON => true,
            LiveStreamingTarget.MOTION_BUILDER => true,
            LiveStreamingTarget.MAYA => true,
            LiveStreamingTarget.CINEMA_4D => true,
            LiveStreamingTarget.TOUCH_DESIGNER => true,
            _ => false,
        };

        /// <summary>
        /// A narrower list than for hands: only Blender and Cinema 4D join the full-frame targets,
        /// so MAYA gets hands but no face.
        /// </summary>
        public static bool SupportsFaceData(LiveStreamingTarget target) => TakesFullFrame(target) || target switch
        {
            LiveStreamingTarget.BLENDER_2_80_ADDON => true,
            LiveStreamingTarget.CINEMA_4D => true,
            _ => false,
        };

        public static bool SupportsRetargeting(LiveStreamingTarget target) => TakesFullFrame(target);
    }
}
