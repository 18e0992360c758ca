/*
 * Reports progress: each value is clamped to 0–1, stored, then sent to onProgressChanged; Title
 * and Id are fixed at construction.
 */
using System;

namespace StudioRuntimes
{
    /// <summary>A long-running job shown in the progress views; reports a progress between 0 and 1.</summary>
    public class StudioRuntimeTask : IProgress<float>
    {
        public event EventHandler<float> onProgressChanged;

        public string Title { get; }
        public StudioRuntimeTaskId Id { get; }
        public StudioRuntimeTaskId StudioRuntimeTaskId => Id;
        public float CurrentProgress { get; private set; }

        public StudioRuntimeTask(string title, StudioRuntimeTaskId id)
        {
            Title = title;
            Id = id;
        }

        public void Report(float value)
        {
            // For example 1.3 becomes 1 and -0.2 becomes 0.
            CurrentProgress = Math.Clamp(value, 0f, 1f);
            onProgressChanged?.Invoke(this, CurrentProgress);
        }
    }
}
