// Stands in for Unity.Profiling.ProfilerRecorder: reads a named counter each time LastValue is asked. Memory
// counters come from the .NET runtime and the process, frame times from the player loop's clock, GC pauses since
// the last read (times in ns); the render counters are 0 as the stand-in renderer draws nothing. Unknown counters
// are not Valid.
using System;
using System.Diagnostics;

namespace Unity.Profiling
{
    public struct ProfilerRecorder : IDisposable
    {
        readonly Func<long> read;

        ProfilerRecorder(Func<long> read) { this.read = read; }

        public bool Valid => read != null;
        public long LastValue => read?.Invoke() ?? 0;

        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1) =>
            new ProfilerRecorder(Counter(statName));

        public static ProfilerRecorder StartNew(string categoryName, string statName, int capacity = 1) =>
            new ProfilerRecorder(Counter(statName));

        static Func<long> Counter(string statName)
        {
            switch (statName)
            {
                case "GC Used Memory":
                case "Total Used Memory": return () => GC.GetTotalMemory(false);
                case "GC Reserved Memory":
                case "Total Reserved Memory": return () => GC.GetGCMemoryInfo().HeapSizeBytes;
                case "System Used Memory": return () => Process.GetCurrentProcess().WorkingSet64;
                case "Main Thread":
                case "PlayerLoop": return () => (long)(UnityEngine.Time.unscaledDeltaTime * 1e9);
                case "GC.Collect":
                    long last = GC.GetTotalPauseDuration().Ticks;
                    return () =>
                    {
                        long now = GC.GetTotalPauseDuration().Ticks, pause = now - last;
                        last = now;
                        return pause * 100;
                    };
                case "Batches Count":
                case "Draw Calls Count":
                case "SetPass Calls Count":
                case "Triangles Count":
                case "Vertices Count":
                case "Camera.Render": return () => 0;
                default: return null;
            }
        }

        public void Dispose() { }
    }
}
