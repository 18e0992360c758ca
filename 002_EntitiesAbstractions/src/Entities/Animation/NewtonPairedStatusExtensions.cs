using Entities.Components;

namespace Entities.Animation {
    public static class NewtonPairedStatusExtensions {
        /// <summary>An actor's state for live-stream frame metadata when no clip plays: streaming when a body capture
        /// device is paired (live only, if asked), else resting.</summary>
        public static (bool isRecording, bool isPlayingSeekingNonRest, bool isPlayingSeekingRest, bool isStreaming) GetPairedStatus(
            this NewtonComponent newton, bool onlyLive) {
            var streaming = newton.TryGetPairedBodyCapture(out _, onlyLive, includeGloves: true);
            return (false, false, !streaming, streaming);
        }
    }
}
