/*
 * Turns a SampledMotion into BVH text. Write builds the HIERARCHY block by recursing through
 * WriteJoint from joint 0, then appends one MOTION line per frame whose values follow the CHANNELS
 * lines written for each joint. ToEulerZXY supplies the rotation values, and F formats every
 * number the same way under any locale.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;

namespace EntitiesExporters.Export {
    /// <summary>Writes a BVH file: the joint hierarchy with rest offsets, then per frame the root's position and every
    /// joint's rotation as Z, X, Y Euler angles in degrees (rotation = Rz·Rx·Ry). Centimetres.</summary>
    public static class BvhWriter {
        /// <summary>
        /// Every position is multiplied by this, so a local offset of 0.25 becomes 25.
        /// </summary>
        private const float CM = 100f;

        public static void Write(SampledMotion motion, string path) {
            var text = new StringBuilder("HIERARCHY\n");
            // Joint 0 is written as ROOT, and each joint's children are found through
            // ParentIndices.
            WriteJoint(motion, 0, 0, text);
            // Frame Time is one frame's length: at 30 fps it is written as 0.033333.
            text.Append("MOTION\n").Append($"Frames: {motion.FrameCount}\n").Append("Frame Time: ").Append(F(1.0 / motion.FrameRate)).Append('\n');
            for (var frame = 0; frame < motion.FrameCount; frame++) {
                // Only joint 0 gets position values; every joint gets three rotation values,
                // matching its CHANNELS line.
                var root = motion.LocalPositions[frame][0] * CM;
                var values = new[] { root.X, root.Y, root.Z }.AsEnumerable();
                for (var joint = 0; joint < motion.JointCount; joint++) {
                    var euler = ToEulerZXY(motion.LocalRotations[frame][joint]);
                    // Appended as Z, X, Y to match the Zrotation Xrotation Yrotation channel
                    // order.
                    values = values.Concat(new[] { euler.Z, euler.X, euler.Y });
                }
                text.Append(string.Join(" ", values.Select(v => F(v)))).Append('\n');
            }
            File.WriteAllText(path, text.ToString());
        }

        private static void WriteJoint(SampledMotion motion, int joint, int depth, StringBuilder text) {
            var indent = new string('\t', depth);
            var offset = motion.RestPositions[joint] * CM;
            // Spaces become underscores because BVH separates its tokens with whitespace.
            text.Append(indent).Append(depth == 0 ? "ROOT " : "JOINT ").Append(motion.JointNames[joint].Replace(' ', '_')).Append('\n');
            text.Append(indent).Append("{\n");
            text.Append(indent).Append($"\tOFFSET {F(offset.X)} {F(offset.Y)} {F(offset.Z)}\n");
            text.Append(indent).Append(depth == 0
                ? "\tCHANNELS 6 Xposition Yposition Zposition Zrotation Xrotation Yrotation\n"
                : "\tCHANNELS 3 Zrotation Xrotation Yrotation\n");
            var children = Enumerable.Range(0, motion.JointCount).Where(i => motion.ParentIndices[i] == joint).ToList();
            foreach (var child in children) WriteJoint(motion, child, depth + 1, text);
            // A joint with no children is closed with an End Site at zero offset.
            if (children.Count == 0) text.Append(indent).Append("\tEnd Site\n").Append(indent).Append("\t{\n").Append(indent).Append("\t\tOFFSET 0 0 0\n").Append(indent).Append("\t}\n");
            text.Append(indent).Append("}\n");
        }

        /// <summary>Euler angles in degrees (x, y, z) with rotation = Rz(z)·Rx(x)·Ry(y).</summary>
        public static Vector3 ToEulerZXY(Quaternion q) {
            // Five entries of the rotation matrix of q, the only ones the Z-X-Y split needs; m21
            // is sin(x), clamped so rounding just past ±1 does not make Asin return NaN. A quarter
            // turn about X (X = W = 0.7071) gives m21 = 1, m20 = m01 = 0 and m22 = m11 = 0, so the
            // result is (90, 0, 0).
            var m01 = 2 * (q.X * q.Y - q.W * q.Z);
            var m11 = 1 - 2 * (q.X * q.X + q.Z * q.Z);
            var m20 = 2 * (q.X * q.Z - q.W * q.Y);
            var m21 = 2 * (q.Y * q.Z + q.W * q.X);
            var m22 = 1 - 2 * (q.X * q.X + q.Y * q.Y);
            const float toDegrees = 180f / MathF.PI;
            return new Vector3(MathF.Asin(Math.Clamp(m21, -1f, 1f)) * toDegrees, MathF.Atan2(-m20, m22) * toDegrees, MathF.Atan2(-m01, m11) * toDegrees);
        }

        /// <summary>
        /// Up to six decimals with trailing zeros dropped and '.' as the decimal point: 1.5 gives
        /// "1.5", 2 gives "2".
        /// </summary>
        private static string F(double value) => value.ToString("0.######", CultureInfo.InvariantCulture);
    }
}
