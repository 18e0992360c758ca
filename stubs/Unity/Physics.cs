// Stands in for UnityEngine's geometry and physics side (Ray, Plane, Space, Physics, Collider, BoxCollider,
// Rigidbody, MeshFilter, RenderSettings): rays and planes compute; the physics parts hold their values,
// nothing simulates.
using System;

namespace UnityEngine
{
    public enum Space { World, Self }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        internal readonly Vector3 origin, direction;
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Plane
    {
        public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
        public Vector3 normal { get; }
        public float distance { get; }

        /// <summary>Where the ray meets the plane; false if it runs parallel or points away.</summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            enter = 0;
            if (Math.Abs(along) < 1e-6f) return false;
            enter = -(Vector3.Dot(ray.origin, normal) + distance) / along;
            return enter > 0;
        }
    }

    public static class Physics
    {
        /// <summary>Nothing simulates, so colliders always follow their transforms: there is nothing to push.</summary>
        public static void SyncTransforms() { }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public Bounds bounds => new Bounds(transform.position + transform.rotation * center, Vector3.Scale(size, transform.lossyScale));
    }

    public class Rigidbody : Component
    {
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public static class RenderSettings
    {
        public static float fogDensity { get; set; } = 0.01f;
    }
}
