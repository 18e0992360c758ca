/*
 * Adapts the model's drawing calls, which take System.Numerics vectors and the model's own colour
 * type, to Unity's Gizmos API by copying each component across.
 */
using Entities.Helper;
using UnityEngine;

namespace Studio2.Scripts.Utilities
{
    /// <summary>Draws the model's gizmos (lines and wire boxes) with Unity's Gizmos.</summary>
    public class EntitiesUnityGizmoDrawer : IEntitiesGizmoDrawer
    {
        public void DrawLine(System.Numerics.Vector3 from, System.Numerics.Vector3 to, EntityTypes.Color.Color color)
        {
            // Gizmos.color is shared state, so it is set before every draw.
            Gizmos.color = ToUnity(color);
            Gizmos.DrawLine(ToUnity(from), ToUnity(to));
        }

        /// <summary>The twelve edges of the box around center.</summary>
        public void DrawWireCube(System.Numerics.Vector3 center, System.Numerics.Vector3 size, EntityTypes.Color.Color color)
        {
            Gizmos.color = ToUnity(color);
            var half = size / 2f;
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                // Bits 0, 1 and 2 of i choose minus or plus half the size on X, Y and Z; i = 5
                // (binary 101) is the corner at +X, −Y, +Z.
                corners[i] = ToUnity(center + new System.Numerics.Vector3(
                    (i & 1) == 0 ? -half.X : half.X, (i & 2) == 0 ? -half.Y : half.Y, (i & 4) == 0 ? -half.Z : half.Z));
            }
            for (int i = 0; i < 8; i++)
            {
                // Each edge joins two corners that differ in one bit. Drawing only from the corner
                // where that bit is clear gives 8 × 3 / 2 = 12 edges, each drawn once.
                foreach (int bit in new[] { 1, 2, 4 })
                {
                    if ((i & bit) == 0) Gizmos.DrawLine(corners[i], corners[i | bit]);
                }
            }
        }

        private static Vector3 ToUnity(System.Numerics.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

        private static Color ToUnity(EntityTypes.Color.Color c) => new Color(c.r, c.g, c.b, c.a);
    }
}
