namespace Jalvorix.LiveStreamService
{
    /// <summary>What an actor is doing in the frame: recording, playing recorded motion, resting, streaming live input.</summary>
    public class ActorFrameMetaData
    {
        public bool IsRecording { get; }
        public bool IsPlayingSeekingNonRest { get; }
        public bool IsPlayingSeekingRest { get; }
        public bool IsStreaming { get; }

        public ActorFrameMetaData(bool isRecording, bool isPlayingSeekingNonRest, bool isPlayingSeekingRest, bool isStreaming)
        {
            IsRecording = isRecording;
            IsPlayingSeekingNonRest = isPlayingSeekingNonRest;
            IsPlayingSeekingRest = isPlayingSeekingRest;
            IsStreaming = isStreaming;
        }
    }
}
