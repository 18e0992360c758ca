/*
 * Declares what a clip animating one actor gives: the actor's guid, separate body, hand and face
 * layers, its main target, and change requests over time ranges.
 */
using System;
using Entities.Animation.Layers;
using Entities.Helper;

namespace Entities.Animation {
    /// <summary>A clip that animates one actor.</summary>
    public interface IActorClip {
        Guid actorGuid { get; }
        event EventHandler<TimeRangeLong> onChangeRequested;
        BaseLayer GetBodyLayer();
        BaseLayer GetLeftHandLayer();
        BaseLayer GetRightHandLayer();
        BaseLayer GetFaceLayer();
        bool HasFaceLayer();
        bool TryGetMainTargetEntity(out Entity entity);
    }
}
