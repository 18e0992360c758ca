/*
 * Declares the controls of a live streamer: start or stop streaming to given endpoints for each
 * target application, shut the service down, and get or set the frame rate, the
 * paired-live-input-only flag and the exposed entity options.
 */
using System.Collections.Generic;
using Entities.Helper;
using Studio.LiveStreamFrames.Structs;

namespace Studio.LiveStreamFrames
{
    /// <summary>Streams the scene's actors and characters to other applications.</summary>
    public interface IStudioLiveStreamer
    {
        void StartLiveStreamingTo(LiveStreamingTarget targetApplication, IEnumerable<LiveStreamEndPoint> endPoints);
        void StopLiveStreamingTo(LiveStreamingTarget targetApplication);
        void ShutdownLiveStreamingService();
        void SetLiveStreamStreamFramerate(float fps);
        float GetLiveStreamFramerate();
        void SetLiveStreamOnlyPairedLiveInput(bool state);
        bool GetLiveStreamOnlyPairedLiveInput();
        ExposedEntityOptions GetLiveStreamExposedEntityOptions();
    }
}
