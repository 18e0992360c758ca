using System;

namespace Entities.Events.LiveInputEvents {
    public class LiveActorClipAddCoilEventArg : EventArgs {
        /// <summary>The root entity of the Coil Pro that came into the world's live input.</summary>
        public Entity CoilRootEntity { get; }

        public LiveActorClipAddCoilEventArg(Entity coilRootEntity) => CoilRootEntity = coilRootEntity;
    }
}
