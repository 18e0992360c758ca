namespace Entities.Pipeline.Passes {
    /// <summary>A component that draws gizmos when the viewport runs its gizmo pass.</summary>
    public interface IGizmoPassHandler {
        void OnGizmoDraw(bool isSelected);
    }
}
