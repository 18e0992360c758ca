/*
 * Chains each job onto the previous one through a tail task, so jobs run in scheduling order on
 * the thread pool. _pending counts jobs scheduled and not yet finished.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TaskManagement
{
    /// <summary>A queue of jobs run one at a time in the order scheduled. A job cancelled before its turn does not run.</summary>
    public class SequentialTaskScheduler : ITaskScheduler
    {
        private readonly object _lock = new object();
        private Task _tail = Task.CompletedTask;
        private int _pending;

        public int pendingCount => _pending;

        public Task Schedule(Func<CancellationToken, Task> job, CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                Interlocked.Increment(ref _pending);
                Task previous = _tail;
                Task run = Run(previous, job, cancellationToken);
                // The tail swallows each job's outcome, so a failed or cancelled job never blocks
                // later ones. The caller still observes its own result through the returned task.
                _tail = run.ContinueWith(_ => { }, TaskScheduler.Default);
                return run;
            }
        }

        private async Task Run(Task previous, Func<CancellationToken, Task> job, CancellationToken cancellationToken)
        {
            try
            {
                // Previous is always a tail continuation, which completes normally, so this wait
                // never throws.
                await previous;
                // Cancellation requested while waiting leaves the job unrun and its task
                // cancelled; the finally still decrements the count.
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Run(() => job(cancellationToken), cancellationToken);
            }
            finally
            {
                Interlocked.Decrement(ref _pending);
            }
        }
    }
}
