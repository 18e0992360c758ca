/*
 * A plain copy of an actor profile that can be taken from an ActorProfileComponent and passed back
 * through SetFromActorProfileData. Lookups use the same helper as the component, so both give the
 * same values for the same measurements.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Helper;
using EntityTypes.Color;

namespace Entities.Components {
    /// <summary>An actor profile as data: name, colour and the entered measurements (presets, undo, sync).</summary>
    public class ActorProfileData : IHaveActorDimensions {
        public string Name;
        public Color Color;
        public Dictionary<ActorDimension, float> Measurements = new();

        public ActorProfileData() { }

        public ActorProfileData(string name, Color color, Dictionary<ActorDimension, float> dimensions) {
            Name = name;
            Color = color;
            // Copies the dictionary, so the caller's dictionary and this one can change
            // independently.
            Measurements = new Dictionary<ActorDimension, float>(dimensions);
        }

        public ActorProfileData(ActorProfileComponent component)
            : this(component.entity?.root.name, component.color, component.EnteredDimensions.ToDictionary(p => p.Key, p => p.Value)) { }

        public float GetTotalHeight() => GetDimensionValue(ActorDimension.TotalHeight, out _);

        public float GetDimensionValue(ActorDimension dimension, out bool isAutoset) =>
            ActorProfileHelper.GetDimensionValue(Measurements, dimension, out isAutoset);

        public void GetMinimumMaximum(ActorDimension dimension, out float minimum, out float maximum) =>
            ActorProfileHelper.GetMinimumMaximum(dimension, out minimum, out maximum);

        /// <summary>
        /// Unlike the component, editing the data raises no property change report.
        /// </summary>
        public void SetDimension(ActorDimension dimension, float value) => Measurements[dimension] = value;

        public void ClearDimension(ActorDimension dimension) => Measurements.Remove(dimension);
    }
}
