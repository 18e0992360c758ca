using System.Collections.Generic;
using UnityEngine;

/// <summary>Immediate-mode gizmos of the 3D view (lines, shapes, actor discs) drawn for one frame: each call puts the
/// gizmo under its id for the frame it is drawn in; the renderer shows the gizmos of the current frame.</summary>
public static class GizmoDrawer
{
    public enum Shape
    {
        CUBE,
        SPHERE,
        DISC,
        FootLeft,
        FootRight,
    }

    public struct Gizmo
    {
        public Shape shape;
        public bool isLine;
        public Vector3 start;
        public Vector3 end;
        public Quaternion rotation;
        public Vector3 scale;
        public float width;
        public Color color;
        public float time;
    }

    private static readonly Dictionary<string, Gizmo> s_gizmos = new Dictionary<string, Gizmo>();

    /// <summary>The gizmos drawn in the current frame, by id.</summary>
    public static IReadOnlyDictionary<string, Gizmo> CurrentGizmos
    {
        get
        {
            var current = new Dictionary<string, Gizmo>();
            foreach (var pair in s_gizmos)
                if (pair.Value.time == Time.time)
                    current[pair.Key] = pair.Value;
            return current;
        }
    }

    public static void DrawLine(string id, Vector3 start, Vector3 end, float width, Color color) =>
        s_gizmos[id] = new Gizmo { isLine = true, start = start, end = end, rotation = Quaternion.identity, scale = Vector3.one, width = width, color = color, time = Time.time };

    public static void DrawGizmo(string id, Vector3 position, Quaternion rotation, Vector3 scale, Color color, Shape shape) =>
        s_gizmos[id] = new Gizmo { shape = shape, start = position, end = position, rotation = rotation, scale = scale, color = color, time = Time.time };

    /// <summary>The flat disc on the floor under an actor.</summary>
    public static void DrawActorDiscGizmo(string id, Vector3 position, Vector3 scale, Color color) =>
        DrawGizmo(id, new Vector3(position.x, 0f, position.z), Quaternion.identity, scale, color, Shape.DISC);
}
