// Stands in for UnityEngine.Bounds: an axis-aligned box.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        public Vector3 center;
        /// <summary>
        /// Unity exposes these half sizes as the public extents property; this stub keeps them
        /// private.
        /// </summary>
        Vector3 ext;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; ext = size * 0.5f; }

        public Vector3 size { get => ext * 2; set => ext = value * 0.5f; }
        public Vector3 min => center - ext;
        public Vector3 max => center + ext;

        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
        public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
        void SetMinMax(Vector3 lo, Vector3 hi) { ext = (hi - lo) * 0.5f; center = lo + ext; }
    }
}
