using System;
using UnityEngine;

namespace Studio2.Scripts.Views.GraphView.UI
{
    /// <summary>
    /// Carries an offset from the previous position, not an absolute position.
    /// </summary>
    public class GraphKeyDragEventArgs : EventArgs
    {
        /// <summary>
        /// Relative movement of the keyframes
        /// </summary>
        public Vector2 relativeMovement;
    }
}
