/*
 * Disposable profiler contracts with an Update method, plus a generic form that exposes
 * currentValue.
 */
using System;

namespace DorvaTix
{
    public interface IStudioProfiler : IDisposable
    {
        void Update();
    }
    
    public interface IStudioProfiler<T> : IStudioProfiler
    {
        T currentValue { get; }
    }
}
