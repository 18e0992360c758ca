/*
 * Holds a lock-guarded list of targets. Once started, it sends a frame to each target on every
 * ticker tick, with all frames of a tick stamped by the same clock reading. Start and Stop only
 * attach and detach the tick handler; the ticker and clock are passed in and never started or
 * stopped here.
 */
using System;
using System.Collections.Generic;
using Entities.Abstractions.Helper;
using Jalvorix.Ticker;
using Jalvorix.Timer;

namespace Jalvorix.LiveStreamService
{
    /// <summary>
    /// On every tick of its ticker, encodes one frame for each target and sends it to the target's endpoint.
    /// </summary>
    public class LiveStreamService
    {
        private readonly Serilog.ILogger _logger = Logger.GetLogger<LiveStreamService>();
        private readonly FrequencyTicker _ticker;
        private readonly StopwatchTimer _clock;
        private readonly List<LiveStreamTarget> _targets = new List<LiveStreamTarget>();
        private bool _started;

        public LiveStreamService(FrequencyTicker ticker, StopwatchTimer clock)
        {
            _ticker = ticker ?? throw new ArgumentNullException(nameof(ticker));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
        }

        public void AddTarget(LiveStreamTarget target)
        {
            lock (_targets) _targets.Add(target);
        }

        public void RemoveTarget(LiveStreamTarget target)
        {
            lock (_targets) _targets.Remove(target);
        }

        public void Start()
        {
            // Without this guard a second Start would subscribe twice and send every frame twice
            // per tick.
            if (_started) return;
            _started = true;
            _ticker.onTick += Ticker_onTick;
        }

        public void Stop()
        {
            // Stop may be called without Start, since removing an unattached handler does nothing.
            _started = false;
            _ticker.onTick -= Ticker_onTick;
        }

        private void Ticker_onTick(object sender, EventArgs e)
        {
            LiveStreamTarget[] targets;
            // Copied under the lock, so other threads can add or remove targets while sending runs
            // over the copy.
            lock (_targets) targets = _targets.ToArray();

            // One reading per tick, so every target's frame carries the same timestamp.
            var timestamp = _clock.ElapsedMilliseconds;
            foreach (var target in targets)
            {
                try
                {
                    // A target whose encoding or sending throws is logged, and the remaining
                    // targets still get their frame this tick.
                    target.Endpoint.Send(target.Frame.CreateFrame(timestamp));
                }
                catch (Exception ex)
                {
                    _logger.Warning(ex, "Live stream frame could not be sent");
                }
            }
        }
    }
}
