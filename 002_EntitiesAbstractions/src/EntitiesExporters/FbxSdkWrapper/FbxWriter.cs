/*
 * Turns a sampled skeleton motion into an FBX file. Each joint becomes one node under its parent,
 * posed at rest. One take then has a single layer that gives each joint X, Y and Z translation and
 * rotation curves, keyed at every frame. Positions are scaled by CM and rotations pass through
 * ToEulerXYZ.
 */
using System;
using System.Numerics;
using Autodesk.Fbx;
using EntitiesExporters.Export;

namespace EntitiesExporters.FbxSdkWrapper {
    /// <summary>Writes a skeleton and its motion through the FBX SDK: a node per joint with its rest pose, and one take
    /// with translation and rotation curves (centimetres; Euler XYZ degrees, rotation = Rz·Ry·Rx).</summary>
    public static class FbxWriter {
        private const float CM = 100f;

        public static void Write(SampledMotion motion, FbxFileFormat format, FbxFileVersion version, string path) {
            var manager = FbxManager.Create();
            try {
                var scene = FbxScene.Create(manager, motion.Name ?? "Scene");
                var nodes = new FbxNode[motion.JointCount];
                for (var joint = 0; joint < motion.JointCount; joint++) {
                    nodes[joint] = FbxNode.Create(scene, motion.JointNames[joint]);
                    (motion.ParentIndices[joint] < 0 ? scene.GetRootNode() : nodes[motion.ParentIndices[joint]]).AddChild(nodes[joint]);
                    nodes[joint].LclTranslation.Set(ToDouble3(motion.RestPositions[joint] * CM));
                    nodes[joint].LclRotation.Set(ToDouble3(ToEulerXYZ(motion.RestRotations[joint])));
                }

                var stack = FbxAnimStack.Create(scene, motion.Name ?? "Take");
                var layer = FbxAnimLayer.Create(scene, "Base Layer");
                stack.AddMember(layer);
                for (var joint = 0; joint < motion.JointCount; joint++) {
                    // Each lambda captures its own copy instead of the loop variable shared by
                    // every closure.
                    var j = joint;
                    AddCurves(nodes[joint].LclTranslation, layer, motion, frame => motion.LocalPositions[frame][j] * CM);
                    AddCurves(nodes[joint].LclRotation, layer, motion, frame => ToEulerXYZ(motion.LocalRotations[frame][j]));
                }

                var exporter = FbxExporter.Create(manager, "");
                // -1 leaves the exporter on its native binary writer; only ASCII looks up a writer
                // by its description.
                var fileFormat = format == FbxFileFormat.Ascii ? manager.GetIOPluginRegistry().FindWriterIDByDescription("FBX ascii (*.fbx)") : -1;
                // The enum name loses its underscores and gains "00", so FBX_2014 becomes
                // FBX201400; the first failing step stops the chain and raises the exception.
                if (!exporter.Initialize(path, fileFormat) || !exporter.SetFileExportVersion($"{version.ToString().Replace("_", "")}00") || !exporter.Export(scene))
                    throw new InvalidOperationException($"The FBX SDK could not write '{path}' ({format}).");
                exporter.Destroy();
            }
            finally {
                manager.Destroy();
            }
        }

        private static void AddCurves(FbxPropertyDouble3 property, FbxAnimLayer layer, SampledMotion motion, Func<int, Vector3> value) {
            var curves = new[] { property.GetCurve(layer, "X", true), property.GetCurve(layer, "Y", true), property.GetCurve(layer, "Z", true) };
            // KeyAdd returns the new key's index for KeySetValue; keys are added only inside this
            // Begin/End bracket.
            foreach (var curve in curves) curve.KeyModifyBegin();
            for (var frame = 0; frame < motion.FrameCount; frame++) {
                var time = FbxTime.FromSecondDouble(motion.StartTime + frame / motion.FrameRate);
                var v = value(frame);
                curves[0].KeySetValue(curves[0].KeyAdd(time), v.X);
                curves[1].KeySetValue(curves[1].KeyAdd(time), v.Y);
                curves[2].KeySetValue(curves[2].KeyAdd(time), v.Z);
            }
            foreach (var curve in curves) curve.KeyModifyEnd();
        }

        private static FbxDouble3 ToDouble3(Vector3 v) => new FbxDouble3(v.X, v.Y, v.Z);

        /// <summary>Euler angles in degrees (x, y, z) with rotation = Rz(z)·Ry(y)·Rx(x).</summary>
        private static Vector3 ToEulerXYZ(Quaternion q) {
            // With R = Rz·Ry·Rx, m20 is -sin(y), while m21/m22 and m10/m00 give the tangents of x
            // and z.
            var m00 = 1 - 2 * (q.Y * q.Y + q.Z * q.Z);
            var m10 = 2 * (q.X * q.Y + q.W * q.Z);
            var m20 = 2 * (q.X * q.Z - q.W * q.Y);
            var m21 = 2 * (q.Y * q.Z + q.W * q.X);
            var m22 = 1 - 2 * (q.X * q.X + q.Y * q.Y);
            const float toDegrees = 180f / MathF.PI;
            // Clamping keeps Asin off NaN when rounding pushes -m20 past ±1; a 90° turn about Z, q
            // = (0, 0, 0.7071, 0.7071), gives m10 = 1 and m00 = 0, so (0, 0, 90).
            return new Vector3(MathF.Atan2(m21, m22) * toDegrees, MathF.Asin(Math.Clamp(-m20, -1f, 1f)) * toDegrees, MathF.Atan2(m10, m00) * toDegrees);
        }
    }
}
