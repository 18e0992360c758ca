using System;
using System.Linq;
using Entities.Abstractions.Generics;
using Entities.Animation.Layers;
using Entities.Helper;
using Entities.Persistence.IWorld;
using EntityTypes;

namespace Entities.Animation {
    /// <summary>Layers that animate one target entity (an actor or a character), played over a range of time.</summary>
    public class AnimationClip : ISceneElement {
        private readonly EventList<BaseLayer> _layers = new EventList<BaseLayer>();
        private TimeRangeLong _playRange;

        public Guid guid { get; } = Guid.NewGuid();
        public string name { get; set; }
        /// <summary>The root entity the clip animates.</summary>
        public Guid mainTargetGuid { get; }

        /// <summary>Raised with the range of time that a change to the clip touches.</summary>
        public event EventHandler<TimeRangeLong> onChangeRequested;

        public AnimationClip(string name, Guid mainTargetGuid) {
            this.name = name;
            this.mainTargetGuid = mainTargetGuid;
        }

        public EventList<BaseLayer> GetLayers() => _layers;

        public void AddLayer(BaseLayer layer) {
            _layers.Add(layer);
            layer.onChangeRequested += (s, range) => onChangeRequested?.Invoke(this, range);
            onChangeRequested?.Invoke(this, layer.range);
        }

        /// <summary>The range set for playing, else the span of all layers.</summary>
        public TimeRangeLong GetPlayRange() {
            if (_playRange != null) return _playRange;
            if (_layers.Count == 0) return new TimeRangeLong();
            return new TimeRangeLong(new TimeLong(_layers.Min(l => l.range.start.ticks)), new TimeLong(_layers.Max(l => l.range.end.ticks)));
        }

        public void SetPlayRange(TimeRangeLong range) {
            _playRange = range;
            onChangeRequested?.Invoke(this, range);
        }

        public bool IsEntityWithGuidInClip(Guid entityGuid) => entityGuid == mainTargetGuid;

        /// <summary>Poses the world at a time: each layer in order, later layers over earlier ones.</summary>
        public void Evaluate(TimeLong time, IWorldOfEntities world) {
            foreach (var layer in _layers)
                layer.Evaluate(time, world);
        }
    }
}
