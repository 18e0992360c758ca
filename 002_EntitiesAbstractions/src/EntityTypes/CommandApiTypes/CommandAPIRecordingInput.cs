using System;

namespace EntityTypes.CommandApiTypes {
    /// <summary>A start or stop of recording asked through the command API.</summary>
    public class CommandAPIRecordingInput {
        public TimeSpan timespan;
        public string filename;
        public bool backToLive;
    }
}
