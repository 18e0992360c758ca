using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Entities.Animation.Actions.LiveActions {
    /// <summary>How many times something happened in the last second (a live stream's frames, the solver's steps), and
    /// that as a percentage of the rate expected.</summary>
    public class LiveRate {
        private readonly Queue<long> _ticks = new Queue<long>();

        public float expectedRate { get; }

        public LiveRate(float expectedRate) {
            this.expectedRate = expectedRate;
        }

        /// <summary>Counts one occurrence now.</summary>
        public void Tick() {
            lock (_ticks) {
                _ticks.Enqueue(Stopwatch.GetTimestamp());
                Trim();
            }
        }

        /// <summary>Occurrences in the last second.</summary>
        public int rate {
            get {
                lock (_ticks) {
                    Trim();
                    return _ticks.Count;
                }
            }
        }

        /// <summary>The rate as a percentage of the expected rate, at most 100.</summary>
        public int quality => expectedRate <= 0 ? 0 : (int)Math.Min(100, Math.Round(rate * 100f / expectedRate));

        private void Trim() {
            var oldest = Stopwatch.GetTimestamp() - Stopwatch.Frequency;
            while (_ticks.Count > 0 && _ticks.Peek() < oldest) _ticks.Dequeue();
        }
    }
}
