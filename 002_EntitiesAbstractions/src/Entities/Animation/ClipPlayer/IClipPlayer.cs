using System;
using System.Collections.Generic;
using Entities.Helper;
using Entities.Persistence.IWorld;
using EntityTypes;

namespace Entities.Animation.ClipPlayer {
    /// <summary>A take: the clips of the actors and characters recorded together, played as one.</summary>
    public interface IClipPlayer : ISceneElement {
        ClipType clipType { get; set; }
        event EventHandler<string> onClipPlayerRenamed;
        List<AnimationClip> GetClips();
        TimeRangeLong GetPlayRange();
        /// <summary>Seconds of the play range.</summary>
        float GetDuration();
        /// <summary>The span of every layer of every clip, whatever play ranges are set.</summary>
        TimeRangeLong GetTimeRangeLong();
        AnimationClip GetFirstValidClip();
        bool IsEntityWithGuidInClip(Guid entityGuid);
        bool IsEntityWithGuidInClip(Guid entityGuid, out AnimationClip clip);
        void Evaluate(TimeLong time, IWorldOfEntities world);
    }
}
