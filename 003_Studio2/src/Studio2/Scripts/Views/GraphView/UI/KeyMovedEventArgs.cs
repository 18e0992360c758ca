/*
 * Carries a moved key's entry together with its new time and height.
 */
using System;

namespace Studio2.Scripts.Views.GraphView.UI
{
    public class KeyMovedEventArgs : EventArgs
    {
        public GraphKeyEntry graphKeyEntry;
        public float newTimeValue;
        public float newheightValue;
    }
}
