using System;

namespace StudioRuntimes.LiveStreaming
{
    /// <summary>The user's live streaming options, kept in the player prefs.</summary>
    [Serializable]
    public class LiveForwarderOptions
    {
        /// <summary>Stream only the live inputs paired to an actor.</summary>
        public bool doStreamOnlyPairedLiveInput;
    }
}
