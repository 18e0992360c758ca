using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Helper;
using Entities.Persistence.IWorld;
using EntityTypes;

namespace Entities.Animation.ClipPlayer {
    /// <summary>A take: its clips (one per actor or character) played together over the union of their play ranges.</summary>
    public class ClipGroup : IClipPlayer {
        private readonly List<AnimationClip> _clips = new List<AnimationClip>();

        public Guid guid { get; } = Guid.NewGuid();
        public string name { get; set; }
        public ClipType clipType { get; set; }

        public ClipGroup(string name, IEnumerable<AnimationClip> clips) {
            this.name = name;
            _clips.AddRange(clips);
            clipType = _clips.Count > 1 ? ClipType.Group : ClipType.Default;
        }

        public List<AnimationClip> GetClips() => _clips;

        public TimeRangeLong GetPlayRange() => Union(_clips.Select(c => c.GetPlayRange()).ToList());

        public float GetDuration() => GetPlayRange().duration.GetSeconds();

        public TimeRangeLong GetTimeRangeLong() => Union(_clips.SelectMany(c => c.GetLayers()).Select(l => l.range).ToList());

        private static TimeRangeLong Union(List<TimeRangeLong> ranges) {
            if (ranges.Count == 0) return new TimeRangeLong();
            return new TimeRangeLong(new TimeLong(ranges.Min(r => r.start.ticks)), new TimeLong(ranges.Max(r => r.end.ticks)));
        }

        /// <summary>The first clip that has a layer to play.</summary>
        public AnimationClip GetFirstValidClip() => _clips.FirstOrDefault(c => c.GetLayers().Count > 0);

        public bool IsEntityWithGuidInClip(Guid entityGuid) => IsEntityWithGuidInClip(entityGuid, out _);

        public bool IsEntityWithGuidInClip(Guid entityGuid, out AnimationClip clip) {
            clip = _clips.FirstOrDefault(c => c.IsEntityWithGuidInClip(entityGuid));
            return clip != null;
        }

        public void Evaluate(TimeLong time, IWorldOfEntities world) {
            foreach (var clip in _clips)
                clip.Evaluate(time, world);
        }
    }
}
