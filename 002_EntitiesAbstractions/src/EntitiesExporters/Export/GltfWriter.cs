/*
 * Builds a SharpGLTF model in two passes over the joints. The first creates the node tree, each
 * node under its parent's node and set to its rest transform. The second adds one animation with a
 * translation and a rotation channel per joint, keyed at each frame's time from the local poses.
 * SaveGLTF then writes the .gltf and its buffer.
 */
using System.Collections.Generic;
using System.Numerics;
using SharpGLTF.Schema2;
using SharpGLTF.Transforms;

namespace EntitiesExporters.Export {
    /// <summary>Writes a glTF 2.0 file (with its .bin buffer beside it): the skeleton as a node tree in its rest pose and
    /// one animation with a translation and a rotation channel per joint.</summary>
    public static class GltfWriter {
        public static void Write(SampledMotion motion, string path) {
            var model = ModelRoot.CreateModel();
            var scene = model.UseScene("Scene");
            var nodes = new Node[motion.JointCount];
            for (var joint = 0; joint < motion.JointCount; joint++) {
                var parent = motion.ParentIndices[joint];
                // nodes[parent] must already exist, which holds only if each parent index is lower
                // than its child's.
                nodes[joint] = parent < 0 ? scene.CreateNode(motion.JointNames[joint]) : nodes[parent].CreateNode(motion.JointNames[joint]);
                // Scale is always one; only rest rotation and position are carried.
                nodes[joint].LocalTransform = new AffineTransform(Vector3.One, motion.RestRotations[joint], motion.RestPositions[joint]);
            }

            // An unnamed motion gets the animation name "Take".
            var animation = model.CreateAnimation(motion.Name ?? "Take");
            for (var joint = 0; joint < motion.JointCount; joint++) {
                // Keys are indexed by float time, so two frames that round to the same float keep
                // only the later pose.
                var translations = new Dictionary<float, Vector3>();
                var rotations = new Dictionary<float, Quaternion>();
                for (var frame = 0; frame < motion.FrameCount; frame++) {
                    // For example, frame 3 at 30 fps from start 0 gives 0.1 s.
                    var time = (float)(motion.StartTime + frame / motion.FrameRate);
                    translations[time] = motion.LocalPositions[frame][joint];
                    rotations[time] = motion.LocalRotations[frame][joint];
                }
                // With no frames there are no keys, so the joint gets no channels.
                if (translations.Count == 0) continue;
                animation.CreateTranslationChannel(nodes[joint], translations);
                animation.CreateRotationChannel(nodes[joint], rotations);
            }
            model.SaveGLTF(path);
        }
    }
}
