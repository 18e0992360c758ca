/*
 * Light colour and intensity as plain fields, white at intensity 1 by default, changed without
 * property change reports.
 */
namespace Entities.Components {
    /// <summary>A scene light.</summary>
    public class LightComponent : EntityComponent {
        public EntityTypes.Color.Color color = new EntityTypes.Color.Color(1f, 1f, 1f);
        public float intensity = 1f;
    }
}
