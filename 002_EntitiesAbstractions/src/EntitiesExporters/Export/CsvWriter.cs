/*
 * Collects the chosen quantities as (name, function) pairs, each giving a world vector for a frame
 * and joint, writes a header and then one row per frame, and saves the whole text at once. Columns
 * are added in a fixed order, and both the header and the rows loop joint, then column, then
 * x/y/z, so every header field lines up with a row field. The rates are not cached. Each
 * acceleration re-evaluates two velocities, and each velocity reads two positions, so the output
 * depends only on the sampled poses and the frame rate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;

namespace EntitiesExporters.Export {
    /// <summary>Writes a CSV file: a row per frame with the time and, per joint, the world values the options ask for:
    /// position (m), velocity (m/s), acceleration (m/s²), angular velocity and acceleration (rad/s, rad/s²).
    /// Rates are backward differences; the first frame's are zero.</summary>
    public static class CsvWriter {
        public static void Write(SampledMotion motion, ExportOptions options, string path) {
            var columns = new List<(string name, Func<int, int, Vector3> value)>();
            Vector3 Position(int f, int j) => motion.WorldPositions[f][j];
            // Differences two successive positions and scales by the frame rate. For example, at
            // 30 fps, x going from 0.00 to 0.10 gives 3 m/s.
            Vector3 Velocity(int f, int j) => f == 0 ? Vector3.Zero : (Position(f, j) - Position(f - 1, j)) * (float)motion.FrameRate;
            // At frame 1 the previous velocity is zero, so the acceleration there is just
            // Velocity(1) times the frame rate.
            Vector3 Acceleration(int f, int j) => f == 0 ? Vector3.Zero : (Velocity(f, j) - Velocity(f - 1, j)) * (float)motion.FrameRate;
            // The change from the previous world rotation to this one is turned into an axis-angle
            // vector and scaled by the rate. For example, 3° about Y per frame at 30 fps gives (0,
            // π/2, 0) rad/s.
            Vector3 AngularVelocity(int f, int j) => f == 0 ? Vector3.Zero
                : RotationVector(motion.WorldRotations[f][j] * Quaternion.Inverse(motion.WorldRotations[f - 1][j])) * (float)motion.FrameRate;
            Vector3 AngularAcceleration(int f, int j) => f == 0 ? Vector3.Zero : (AngularVelocity(f, j) - AngularVelocity(f - 1, j)) * (float)motion.FrameRate;

            // The order of these checks fixes the order of the quantities within each joint's
            // block of columns.
            if (options.CSVPosition) columns.Add(("position", Position));
            if (options.CSVVelocity) columns.Add(("velocity", Velocity));
            if (options.CSVAcceleration) columns.Add(("acceleration", Acceleration));
            if (options.CSVAngularVelocity) columns.Add(("angularVelocity", AngularVelocity));
            if (options.CSVAngularAcceleration) columns.Add(("angularAcceleration", AngularAcceleration));

            var text = new StringBuilder("time");
            // A comma in a joint name would add a field to the header, so it is replaced by an
            // underscore.
            foreach (var joint in motion.JointNames)
                foreach (var column in columns)
                    foreach (var axis in new[] { "x", "y", "z" })
                        text.Append(',').Append(joint.Replace(',', '_')).Append('.').Append(column.name).Append('.').Append(axis);
            // Rows end with a bare '\n' whatever the platform.
            text.Append('\n');
            for (var frame = 0; frame < motion.FrameCount; frame++) {
                // Time is the start plus the frame index divided by the rate. For example, frame
                // 45 at 30 fps from start 0 gives 1.5.
                text.Append(F(motion.StartTime + frame / motion.FrameRate));
                // JointCount is the number of JointNames, the same list the header loops over.
                for (var joint = 0; joint < motion.JointCount; joint++)
                    foreach (var column in columns) {
                        var v = column.value(frame, joint);
                        text.Append(',').Append(F(v.X)).Append(',').Append(F(v.Y)).Append(',').Append(F(v.Z));
                    }
                text.Append('\n');
            }
            // Replaces any existing file at the path.
            File.WriteAllText(path, text.ToString());
        }

        /// <summary>The rotation's axis scaled by its angle in radians (the shorter way round).</summary>
        private static Vector3 RotationVector(Quaternion q) {
            // q and -q are the same rotation; keeping W ≥ 0 makes the half-angle at most 90°, so
            // the angle is at most π.
            if (q.W < 0) q = Quaternion.Negate(q);
            // For a unit quaternion the length of the vector part is sin(θ/2).
            var sinHalf = new Vector3(q.X, q.Y, q.Z).Length();
            // A near-identity rotation has no usable axis, so zero is returned instead of dividing
            // by almost nothing.
            if (sinHalf < 1e-7f) return Vector3.Zero;
            // The unit axis is scaled by θ = 2·atan2(sin, cos of the half-angle). For example, (0,
            // 0.7071, 0, 0.7071) gives (0, π/2, 0).
            return new Vector3(q.X, q.Y, q.Z) / sinHalf * (2f * MathF.Atan2(sinHalf, q.W));
        }

        /// <summary>
        /// Prints up to six decimals and drops trailing zeros: 2 → "2", 1.5 → "1.5", 0.1234567 →
        /// "0.123457". The invariant culture keeps a dot separator, so a decimal comma never splits
        /// a field.
        /// </summary>
        private static string F(double value) => value.ToString("0.######", CultureInfo.InvariantCulture);
    }
}
