/*
 * Camera settings kept as plain fields, so changes to them raise no property change reports.
 */
namespace Entities.Components {
    /// <summary>A scene camera.</summary>
    public class CameraComponent : EntityComponent {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.1f;
        public float farClipPlane = 1000f;
    }
}
