/*
 * Drives a periodic callback from a dedicated background thread that is paced by a Stopwatch.
 * Start spawns the thread at most once while running. UpdateFrequency can change the period while
 * the loop runs. Dispose clears the running flag, so the loop exits after its current sleep or
 * tick.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Jalvorix.Ticker
{
    /// <summary>
    /// Raises <see cref="onTick"/> on a background thread once every period (in ms) while started.
    /// </summary>
    public class FrequencyTicker : IDisposable
    {
        public event EventHandler onTick;

        private long _periodMs;
        private Thread _thread;
        private volatile bool _running;

        public FrequencyTicker(long periodMs)
        {
            UpdateFrequency(periodMs);
        }

        public void Start()
        {
            if (_running) return;
            _running = true;
            _thread = new Thread(Run) { IsBackground = true, Name = nameof(FrequencyTicker) };
            _thread.Start();
        }

        public void UpdateFrequency(long periodMs)
        {
            if (periodMs <= 0) throw new ArgumentOutOfRangeException(nameof(periodMs), "Period must be positive");
            Interlocked.Exchange(ref _periodMs, periodMs);
        }

        private void Run()
        {
            var stopwatch = Stopwatch.StartNew();
            long nextTick = Interlocked.Read(ref _periodMs);
            while (_running)
            {
                // Sleeps until the next due time: with a tick due at 100 ms and 60 ms elapsed, it
                // sleeps 40 ms and checks again.
                var wait = nextTick - stopwatch.ElapsedMilliseconds;
                if (wait > 0)
                {
                    Thread.Sleep((int)wait);
                    continue;
                }

                // Handlers run on the ticker thread, so a slow handler pushes back the next tick.
                onTick?.Invoke(this, EventArgs.Empty);
                // Skip ticks that were missed rather than firing them in a burst.
                nextTick = Math.Max(nextTick + Interlocked.Read(ref _periodMs), stopwatch.ElapsedMilliseconds);
            }
        }

        public void Dispose()
        {
            _running = false;
        }
    }
}
