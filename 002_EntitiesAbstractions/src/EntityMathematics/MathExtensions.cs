/*
 * Converts between Euler angles in degrees and quaternions using System.Numerics, with Y as yaw, X
 * as pitch and Z as roll, and adds a Magnitude alias for vector length.
 */
using System;
using System.Numerics;

namespace EntityMathematics.Extensions {
    /// <summary>Euler angles in degrees, applied Z, then X, then Y (yaw Y, pitch X, roll Z).</summary>
    public static class MathExtensions {
        private const float DEG_TO_RAD = MathF.PI / 180f;
        private const float RAD_TO_DEG = 180f / MathF.PI;

        public static Quaternion Euler(this Vector3 eulerDegrees) =>
            Quaternion.CreateFromYawPitchRoll(eulerDegrees.Y * DEG_TO_RAD, eulerDegrees.X * DEG_TO_RAD, eulerDegrees.Z * DEG_TO_RAD);

        public static Vector3 ToEuler(this Quaternion q) {
            // The value is clamped so that rounding on a slightly non-unit quaternion cannot push
            // Asin outside its domain of -1 to 1.
            var sinPitch = Math.Clamp(2f * (q.W * q.X - q.Y * q.Z), -1f, 1f);
            var pitch = MathF.Asin(sinPitch);
            var yaw = MathF.Atan2(2f * (q.W * q.Y + q.X * q.Z), 1f - 2f * (q.X * q.X + q.Y * q.Y));
            var roll = MathF.Atan2(2f * (q.W * q.Z + q.X * q.Y), 1f - 2f * (q.X * q.X + q.Z * q.Z));
            return new Vector3(pitch * RAD_TO_DEG, yaw * RAD_TO_DEG, roll * RAD_TO_DEG);
        }

        public static float Magnitude(this Vector3 v) => v.Length();
    }
}
