using System;
using System.Linq;
using System.Runtime.Serialization;
using Entities.Abstractions.Generics;
using Entities.Animation.Layers;
using Entities.Helper;
using EntityTypes;

namespace Entities.Animation {
    /// <summary>A named stack of layers.</summary>
    public abstract class BaseClip : ISceneElement {
        private readonly EventList<BaseLayer> _layers = new EventList<BaseLayer>();

        public Guid guid { get; } = Guid.NewGuid();
        public string name { get; set; }

        /// <summary>Raised with the range of time that a change to the clip touches.</summary>
        public event EventHandler<TimeRangeLong> onChangeRequested;

        protected BaseClip(string name) => this.name = name;

        public EventList<BaseLayer> GetLayers() => _layers;

        public void AddLayer(BaseLayer layer) {
            _layers.Add(layer);
            Listen(layer);
            RaiseChangeRequested(layer.range);
        }

        private void Listen(BaseLayer layer) => layer.onChangeRequested += (s, range) => RaiseChangeRequested(range);

        /// <summary>A clip read from a world file: its layers' changes are its changes, as for the layers added to it.</summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) => _layers.ForEach(Listen);

        public TimeLong GetLayersMinTime() => _layers.Count == 0 ? TimeLong.zero : new TimeLong(_layers.Min(l => l.range.start.ticks));

        public TimeLong GetLayersMaxTime() => _layers.Count == 0 ? TimeLong.zero : new TimeLong(_layers.Max(l => l.range.end.ticks));

        /// <summary>Seconds from the first layer's start to the last layer's end.</summary>
        public float GetLayersDuration() => (GetLayersMaxTime() - GetLayersMinTime()).GetSeconds();

        protected void RaiseChangeRequested(TimeRangeLong range) => onChangeRequested?.Invoke(this, range);
    }
}
