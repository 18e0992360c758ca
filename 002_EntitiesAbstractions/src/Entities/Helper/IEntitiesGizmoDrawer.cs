using System.Numerics;
using EntityTypes.Color;

namespace Entities.Helper {
    /// <summary>What draws the model's gizmos; the program sets one on <see cref="EntitiesGizmo.gizmoDrawer"/>.</summary>
    public interface IEntitiesGizmoDrawer {
        void DrawLine(Vector3 from, Vector3 to, Color color);
        void DrawWireCube(Vector3 center, Vector3 size, Color color);
    }
}
