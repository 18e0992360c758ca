using System;

namespace StudioRuntimes.Syncing
{
    /// <summary>How far an item's upload got, between 0 and 1.</summary>
    public class SyncProgress : IProgress<float>
    {
        public event EventHandler<float> onProgressUpdated;

        public float value { get; private set; }

        public void Report(float progress)
        {
            value = progress;
            onProgressUpdated?.Invoke(this, progress);
        }
    }
}
