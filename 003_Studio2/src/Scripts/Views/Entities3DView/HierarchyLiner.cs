/*
 * Draws a line from every transform in this object's subtree to each of its children, recursing
 * depth-first. By default it draws every frame through GizmoDrawer using lineWidth and lineColor.
 * With useGizmosInstead set, it draws editor gizmos in OnDrawGizmos instead.
 */
using UnityEngine;

namespace Studio2.Scripts.Views.Entities3DView
{
    public class HierarchyLiner : MonoBehaviour
    {
        public float lineWidth = 0.2f;
        public Color lineColor = new Color(0.96f, 1f, 0.45f);

        [SerializeField] private bool useGizmosInstead = false;

        void Update()
        {
            if (!useGizmosInstead)
            {
                DrawLine(transform);
            }
        }

        private void OnDrawGizmos()
        {
            if (useGizmosInstead)
            {
                DrawLine2(transform);
            }
        }

        private void DrawLine(Transform parent)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                // The key joins the parent and child instance IDs, giving each parent–child pair
                // its own identifier that stays the same from frame to frame.
                GizmoDrawer.DrawLine(parent.GetInstanceID().ToString() + "-" + child.GetInstanceID().ToString(), parent.position, child.position, lineWidth, lineColor);

                DrawLine(child);
            }
        }

        private void DrawLine2(Transform parent)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);

                Gizmos.DrawLine(parent.position, child.position);
                DrawLine2(child);
            }
        }
    }
}
