/*
 * Starts a Unity profiler recorder for one counter on construction, copies its last value as the
 * current sample each frame, and disposes the recorder with the profiler.
 */
using Unity.Profiling;

namespace DorvaTix.Data
{
    /// <summary>Samples a Unity profiler counter once a frame.</summary>
    public abstract class BaseUnityProfilerRecorderOneValueCountProfiler : BaseOneValueCountProfiler<long>
    {
        private ProfilerRecorder _recorder;

        protected BaseUnityProfilerRecorderOneValueCountProfiler(ProfilerCategory category, string statName)
        {
            _recorder = ProfilerRecorder.StartNew(category, statName);
        }

        public override void Update()
        {
            // Frames where the recorder is not valid keep the previous value.
            if (_recorder.Valid) WriteNextSample(_recorder.LastValue);
        }

        public override void Dispose()
        {
            _recorder.Dispose();
        }
    }
}
