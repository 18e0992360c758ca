/*
 * Event data that hands listeners the take a finished recording produced, as an IClipPlayer.
 */
using System;
using Entities.Animation.ClipPlayer;

namespace Entities.Events.WorldEvents {
    public class OnRecordingStoppedEventArgs : EventArgs {
        /// <summary>The take the recording made.</summary>
        public IClipPlayer RecordedClip { get; }

        public OnRecordingStoppedEventArgs(IClipPlayer recordedClip) => RecordedClip = recordedClip;
    }
}
