using System;
using Entities.Components.Animation;
using Entities.Components.Reference;
using Entities.Helper;
using Entities.Persistence.IWorld;
using EntityTypes;

namespace Entities.Animation {
    /// <summary>Layers that animate one target entity (an actor or a character), played over a range of time.</summary>
    public class AnimationClip : BaseClip {
        /// <summary>The range set for playing; null plays the span of all layers.</summary>
        public TimeRangeLong playRange { get; private set; }
        /// <summary>The root entity the clip animates.</summary>
        public Guid mainTargetGuid { get; private set; }

        public AnimationClip(string name, Guid mainTargetGuid) : base(name) {
            this.mainTargetGuid = mainTargetGuid;
        }

        public TimeRangeLong GetPlayRange() => playRange ?? new TimeRangeLong(GetLayersMinTime(), GetLayersMaxTime());

        public TimeLong GetPlayRangeStartTime() => GetPlayRange().start;

        public TimeLong GetPlayRangeEndTime() => GetPlayRange().end;

        /// <summary>Seconds of the play range.</summary>
        public float GetDuration() => GetPlayRange().duration.GetSeconds();

        public void SetPlayRange(TimeRangeLong range) {
            playRange = range;
            RaiseChangeRequested(range);
        }

        /// <summary>The world the clip's take belongs to, set when the take is added to it.</summary>
        public IWorldOfEntities world { get; internal set; }

        /// <summary>The animatable of the main target, as found in the clip's world now (not valid when it is not there).</summary>
        public ComponentReference<AnimatableComponent> mainTarget =>
            new ComponentReference<AnimatableComponent>(TryGetMainTargetEntity(out var entity) ? entity.GetComponentInChildren<AnimatableComponent>() : null);

        /// <summary>The take's reference: the root of the main target's hierarchy in the clip's world (none when it is not there).</summary>
        public TakeMetaData targetReferenceMetaData => new TakeMetaData(TryGetMainTargetEntity(out var entity) ? entity.root : null);

        /// <summary>Makes the entity of the animatable the clip's main target (the actor the clip plays on).</summary>
        public void SetMainTarget(AnimatableComponent target) {
            if (target?.entity == null || target.entity.guid == mainTargetGuid) return;
            mainTargetGuid = target.entity.guid;
            RaiseChangeRequested(GetPlayRange());
        }

        public bool TryGetMainTargetEntity(out Entity entity) => (entity = world?.FindEntity(mainTargetGuid)) != null;

        public bool IsEntityWithGuidInClip(Guid entityGuid) => entityGuid == mainTargetGuid;

        /// <summary>Poses the world at a time: each layer in order, later layers over earlier ones.</summary>
        public void Evaluate(TimeLong time, IWorldOfEntities world) {
            foreach (var layer in GetLayers())
                layer.Evaluate(time, world);
        }
    }
}
