/*
 * Stores samples in a fixed-size ring buffer. Subclasses write through WriteNextSample and read
 * the average, min and max of the samples held so far.
 */
using System.Linq;

namespace DorvaTix.Profilers
{
    /// <summary>A time profiler keeping its last <see cref="sampleCapacity"/> samples (in ns).</summary>
    public abstract class BaseTimeProfiler : IStudioProfiler<long>
    {
        private readonly long[] _samples;
        private int _count;
        private int _next;

        public int sampleCapacity => _samples.Length;
        public long currentValue { get; private set; }

        protected BaseTimeProfiler(int sampleCapacity)
        {
            _samples = new long[sampleCapacity];
        }

        protected void WriteNextSample(long sample)
        {
            currentValue = sample;
            _samples[_next] = sample;
            // With capacity 3, the fourth sample goes to slot 0 and replaces the oldest, while the
            // count stays at 3.
            _next = (_next + 1) % _samples.Length;
            if (_count < _samples.Length) _count++;
        }

        /// <summary>
        /// Only filled slots count, so unused zeros do not pull the results down. With no samples,
        /// each statistic is 0.
        /// </summary>
        public double GetAverageInSamples() => _count == 0 ? 0 : _samples.Take(_count).Average();

        public long GetMinInSamples() => _count == 0 ? 0 : _samples.Take(_count).Min();

        public long GetMaxInSamples() => _count == 0 ? 0 : _samples.Take(_count).Max();

        public abstract void Update();

        public abstract void Dispose();
    }
}
