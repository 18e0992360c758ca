/*
 * An RGBA color of four floats, with alpha defaulting to 1, and value equality.
 */
using System;

namespace EntityTypes.Color {
    public struct Color : IEquatable<Color> {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>
        /// Channels are compared with exact float equality, so nearly equal colors count as
        /// different.
        /// </summary>
        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        /// <summary>
        /// Combines the same four fields that Equals compares, so equal colors hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public static bool operator ==(Color x, Color y) => x.Equals(y);
        public static bool operator !=(Color x, Color y) => !x.Equals(y);

        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }
}
