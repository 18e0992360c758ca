/*
 * Exposes a nested object as a read-only container whose children are the factory's details of
 * that object.
 */
namespace Entities.ExposedDetails.DetailContainers {
    /// <summary>The members of a nested object.</summary>
    public class ExposedClassContainer : ExposedContainer {
        private readonly object _value;

        public bool isExpandable { get; }

        public ExposedClassContainer(string name, object value, bool isExpandable = true) : base(name) {
            _value = value;
            this.isExpandable = isExpandable;
            // The children are gathered once, at construction; a null value yields none, because
            // GetDetails returns an empty list for null.
            nestedDetails.AddRange(ExposedPropertyFactory.GetDetails(value));
        }

        public override object GetValue() => _value;

        public override bool IsReadOnly() => true;
    }
}
