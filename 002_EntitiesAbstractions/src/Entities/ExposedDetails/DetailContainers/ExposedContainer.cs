using Entities.Abstractions.Generics;

namespace Entities.ExposedDetails.DetailContainers {
    /// <summary>A detail holding other details (a nested object or a list).</summary>
    public abstract class ExposedContainer : BaseExposedDetail {
        public EventList<BaseExposedDetail> nestedDetails { get; } = new EventList<BaseExposedDetail>();

        protected ExposedContainer(string name) : base(name, ExposedPropertyType.Container) { }
    }
}
