/*
 * Carries an animator time update: the clip time and its fraction of the play range.
 */
using System;
using EntityTypes;

namespace Entities.Animator {
    public class TimeUpdateEventArgs : EventArgs {
        public TimeLong time { get; }
        /// <summary>
        /// Zero when the play range has no length.
        /// </summary>
        public float normalizedTime { get; }

        public TimeUpdateEventArgs(TimeLong time, float normalizedTime) {
            this.time = time;
            this.normalizedTime = normalizedTime;
        }
    }
}
