/*
 * Event data carrying a value and a toggle state, which is false when the caller omits it.
 */
using System;

namespace Studio2.Scripts.Models
{
    public class ToggleActionArgs<T> : EventArgs
    {
        public T value;
        public bool toggleState;

        public ToggleActionArgs(T value, bool toggleState = false)
        {
            this.value = value;
            this.toggleState = toggleState;
        }
    }
}
