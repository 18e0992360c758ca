/*
 * Starts a Unity profiler recorder for one timing stat, by category name or by category, sized to
 * the base buffer. Each update feeds the recorder's last value into that buffer, and disposal
 * releases the recorder.
 */
using DorvaTix.Profilers;
using Unity.Profiling;

namespace DorvaTix.Data
{
    /// <summary>Samples a Unity profiler timing once a frame.</summary>
    public abstract class BaseUnityProfilerRecorderTimeProfiler : BaseTimeProfiler
    {
        private ProfilerRecorder _recorder;

        protected BaseUnityProfilerRecorderTimeProfiler(string categoryName, string statName, int sampleCapacity) : base(sampleCapacity)
        {
            _recorder = ProfilerRecorder.StartNew(categoryName, statName, sampleCapacity);
        }

        protected BaseUnityProfilerRecorderTimeProfiler(ProfilerCategory category, string statName, int sampleCapacity) : base(sampleCapacity)
        {
            _recorder = ProfilerRecorder.StartNew(category, statName, sampleCapacity);
        }

        public override void Update()
        {
            // An invalid recorder writes nothing, so the buffer and the current value stay as they
            // were.
            if (_recorder.Valid) WriteNextSample(_recorder.LastValue);
        }

        public override void Dispose()
        {
            _recorder.Dispose();
        }
    }
}
