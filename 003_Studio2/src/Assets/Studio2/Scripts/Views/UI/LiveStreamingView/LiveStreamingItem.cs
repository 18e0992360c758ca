/*
 * Serializable settings for one streaming target: the target, its connection list and a forwarded
 * flag. The name, the capability flags and the sort rank are all worked out from the target on
 * each read, so only the target needs to be stored to restore them.
 */
using System;
using Entities.Abstractions.Generics;
using Entities.Extensions;
using Studio.LiveStreamFrames.Structs;

namespace Assets.Studio2.Scripts.Views.UI.LiveStreamingView
{
    [Serializable]
    public class LiveStreamingItem
    {
        public LiveStreamingTarget target;
        public string name => target.GetDescription();
        /// <summary>
        /// EventList, so views bound to it can react when connections are added or removed.
        /// </summary>
        public EventList<LiveStreamingConnectionItem> liveStreamingConnectionItems = new();
        public bool isForwarded;
        public bool isSupportingFaceCapture => LiveStreamingHelper.SupportsFaceData(target);
        public bool isSupportingSmartGloves => LiveStreamingHelper.SupportsHandData(target);
        public bool isSupportingSmartSuit => LiveStreamingHelper.SupportsBodyData(target);
        public bool isSupportingRetargeting => LiveStreamingHelper.SupportsRetargeting(target);

        /// <summary>
        /// Fixed rank per target. In an ascending sort, any target not listed gets 100, which
        /// places it after ranks 1 to 13 and before COMMAND_API at 1000.
        /// </summary>
        public int SortOrder => target switch
        {
            LiveStreamingTarget.UNREAL_ENGINE_5 => 1,
            LiveStreamingTarget.RJSON_4_BinaryCodec_Only => 2,
            LiveStreamingTarget.RJSON_4 => 3,
            LiveStreamingTarget.BLENDER_2_80_ADDON => 4,
            LiveStreamingTarget.MOTION_BUILDER => 5,
            LiveStreamingTarget.MAYA => 6,
            LiveStreamingTarget.UNITY => 7,
            LiveStreamingTarget.SOURCE => 8,
            LiveStreamingTarget.TD_MAX => 9,
            LiveStreamingTarget.CUSTOM => 10,
            LiveStreamingTarget.CINEMA_4D => 11,
            LiveStreamingTarget.COLLECTION_OF_PLUGINS => 12,
            LiveStreamingTarget.TOUCH_DESIGNER => 13,
            LiveStreamingTarget.COMMAND_API => 1000,
            _ => 100
        };
    }
}
