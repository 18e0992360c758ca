using System;

namespace Entities.Animation {
    /// <summary>A clip that animates one actor.</summary>
    public interface IActorClip {
        Guid actorGuid { get; }
    }
}
