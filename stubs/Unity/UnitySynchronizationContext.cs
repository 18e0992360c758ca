// Stands in for Unity's UnitySynchronizationContext: the main thread's context, so that an await resumes on the
// main thread. The host installs it on the thread running the player loop; each frame runs what was posted to it.
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    public sealed class UnitySynchronizationContext : SynchronizationContext
    {
        static readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> posted =
            new ConcurrentQueue<(SendOrPostCallback, object)>();
        static int mainThreadId = -1;

        /// <summary>Makes the calling thread the main thread and its context this one.</summary>
        public static void Install()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            SetSynchronizationContext(new UnitySynchronizationContext());
        }

        public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == mainThreadId) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Work posted while this drains also runs in the same call; Unity's defers it to the next
        /// frame.
        /// </summary>
        internal static void ExecutePending()
        {
            while (posted.TryDequeue(out var work)) work.callback(work.state);
        }
    }
}
