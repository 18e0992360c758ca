namespace DorvaTix.Data
{
    /// <summary>A profiler whose value is its latest sample.</summary>
    public abstract class BaseOneValueCountProfiler<T> : IStudioProfiler<T>
    {
        public T currentValue { get; private set; }

        protected virtual void WriteNextSample(T sample)
        {
            currentValue = sample;
        }

        public abstract void Update();

        public abstract void Dispose();
    }
}
