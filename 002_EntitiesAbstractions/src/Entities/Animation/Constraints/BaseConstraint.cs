namespace Entities.Animation.Constraints {
    /// <summary>A rule applied to an action's pose after its curves are evaluated.</summary>
    public abstract class BaseConstraint {
        public System.Guid guid { get; } = System.Guid.NewGuid();
        public bool isConstraintActive { get; set; } = true;
    }
}
