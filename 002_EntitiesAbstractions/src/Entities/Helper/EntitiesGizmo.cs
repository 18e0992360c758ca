using System.Numerics;
using EntityTypes.Color;

namespace Entities.Helper {
    /// <summary>Gizmo drawing for the engine-independent model: forwards to the drawer the program set, if any.</summary>
    public static class EntitiesGizmo {
        public static IEntitiesGizmoDrawer gizmoDrawer { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to, Color color) => gizmoDrawer?.DrawLine(from, to, color);

        public static void DrawWireCube(Vector3 center, Vector3 size, Color color) => gizmoDrawer?.DrawWireCube(center, size, color);
    }
}
