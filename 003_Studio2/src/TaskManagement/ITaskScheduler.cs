using System;
using System.Threading;
using System.Threading.Tasks;

namespace TaskManagement
{
    /// <summary>Runs scheduled jobs one after another, off the caller's thread.</summary>
    public interface ITaskScheduler
    {
        int pendingCount { get; }
        Task Schedule(Func<CancellationToken, Task> job, CancellationToken cancellationToken);
    }
}
