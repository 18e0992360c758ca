/*
 * Event data that hands one take, as an IClipPlayer, to handlers.
 */
using System;

namespace Entities.Animation.ClipPlayer {
    public class ActiveClipEventArgs : EventArgs {
        public IClipPlayer Clip { get; }

        public ActiveClipEventArgs(IClipPlayer clip) => Clip = clip;
    }
}
