/*
 * Export checks the task and gathers the clips of each requested take; for each clip, Sample poses
 * the world frame by frame and records the joints into a SampledMotion, which the writer for the
 * chosen format saves. Because sampling moves the world's entities, Export snapshots every
 * entity's local transform first and restores them in a finally block. That block also writes a
 * log of the files produced, so a failed or cancelled export still leaves one. SelectJoints picks
 * and names the joints, Ancestor links each to its nearest chosen ancestor, and Capture turns
 * world transforms into parent-relative ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading;
using Entities;
using Entities.Animation;
using Entities.Components;
using Entities.Persistence;
using EntitiesExporters.FbxSdkWrapper;
using EntityTypes;

namespace EntitiesExporters.Export {
    /// <summary>Runs an export task: samples each clip of the chosen takes at the task's frame rate over its range and
    /// writes one file per clip in the chosen format. The world's pose is put back afterwards.</summary>
    public static class ClipExporter {
        public static List<string> Export(World world, ExportTask task, IProgress<float> progress = null, CancellationToken token = default) {
            if (world == null) throw new ArgumentNullException(nameof(world));
            if (task?.Options == null) throw new ArgumentException("The export task has no options.", nameof(task));
            if (task.Options.Framerate <= 0) throw new ArgumentOutOfRangeException(nameof(task), "The export frame rate must be positive.");
            // An unknown take id throws before any directory or file is made.
            var clips = task.ClipGuidsToExport.SelectMany(id => (world.GetClipPlayerByID(id) ??
                throw new ArgumentException($"No take with id {id} in the world.", nameof(task))).GetClips()).ToList();
            Directory.CreateDirectory(task.ExportDirectory);

            // Evaluating clips overwrites these transforms, so they are saved here and put back in
            // the finally block.
            var saved = world.Entities.Select(e => (e, e.transform.localPosition, e.transform.localRotation, e.transform.localScale)).ToList();
            var written = new List<string>();
            try {
                foreach (var clip in clips) {
                    var motion = Sample(world, clip, task, token);
                    // With several clips each file gets its clip's name appended, so task name
                    // "walk" and clip "Take1" give "walk_Take1".
                    var name = clips.Count == 1 ? task.FileName : $"{task.FileName}_{clip.name}";
                    var path = GetPath(task, name);
                    switch (task.Options.Format) {
                        case ExportFormats.BVH: BvhWriter.Write(motion, path); break;
                        case ExportFormats.CSV: CsvWriter.Write(motion, task.Options, path); break;
                        case ExportFormats.GLTF: GltfWriter.Write(motion, path); break;
                        // Any format not listed above is written as FBX.
                        default: FbxWriter.Write(motion, task.Options.FbxFileFormat, task.Options.FbxFileVersion, path); break;
                    }
                    written.Add(path);
                    // Reports the fraction done after each file: with 4 clips, 0.25, 0.5, 0.75 and
                    // 1.
                    progress?.Report(written.Count / (float)clips.Count);
                }
            }
            finally {
                foreach (var (entity, position, rotation, scale) in saved) {
                    entity.transform.localPosition = position;
                    entity.transform.localRotation = rotation;
                    entity.transform.localScale = scale;
                }
                // The log's header line records how many clips were written out of how many, then
                // lists each written path.
                task.GeneratedLogFilePath = Path.Combine(task.ExportDirectory, task.FileName + "_export.log");
                File.WriteAllLines(task.GeneratedLogFilePath,
                    new[] { $"{DateTime.UtcNow:O} {task.Options.Format} at {task.Options.Framerate} fps, {written.Count} of {clips.Count} clips" }.Concat(written));
            }
            return written;
        }

        private static string GetPath(ExportTask task, string name) {
            // The extension is the format's name in lower case, so BVH gives ".bvh".
            var extension = "." + task.Options.Format.ToString().ToLowerInvariant();
            var path = Path.Combine(task.ExportDirectory, name + extension);
            // Without overriding, a counter is appended until the name is free: if walk.bvh and
            // walk_1.bvh exist, walk_2.bvh is used.
            for (var i = 1; !task.Options.OverrideExistingFiles && File.Exists(path); i++)
                path = Path.Combine(task.ExportDirectory, $"{name}_{i}{extension}");
            return path;
        }

        public static SampledMotion Sample(World world, AnimationClip clip, ExportTask task, CancellationToken token = default) {
            var options = task.Options;
            var root = world.FindEntity(clip.mainTargetGuid) ?? throw new InvalidOperationException($"Clip '{clip.name}' animates nothing in the world.");
            var joints = SelectJoints(root, options, out var names);
            var motion = new SampledMotion { Name = clip.name, FrameRate = options.Framerate };
            motion.JointNames.AddRange(names);
            // Each joint's parent is the index of its nearest selected ancestor; a joint with none
            // gets -1, because IndexOf(null) finds nothing.
            motion.ParentIndices.AddRange(joints.Select(j => joints.IndexOf(Ancestor(j, joints))));
            if (options.RootNodeNaming == ExportRootNodeNaming.Root) motion.JointNames[0] = "Root";

            // A range set on the task takes precedence over the clip's own play range.
            var range = task.Range ?? clip.GetPlayRange();
            if (!options.StartAnimationAtTimeZero) motion.StartTime = range.start.GetSecondsDouble();
            // Both ends of the range are included, so 2 s at 30 fps gives floor(60 + 1e-6) + 1 =
            // 61 frames; the 1e-6 absorbs floating-point error that would otherwise land just
            // below a whole number.
            var count = (int)Math.Floor(range.duration.GetSecondsDouble() * options.Framerate + 1e-6) + 1;
            // The Scene rest pose is captured before any evaluation, from the pose the world has
            // now; FirstFrame waits until frame 0 has been evaluated.
            if (options.RestPose == ExportSkeletonPose.Scene) Capture(motion, joints, true);
            for (var frame = 0; frame < count; frame++) {
                // Cancellation is checked once per frame, and the thrown exception passes through
                // Export's finally, which still restores the pose.
                token.ThrowIfCancellationRequested();
                clip.Evaluate(range.start + new TimeLong(frame / options.Framerate), world);
                if (frame == 0 && options.RestPose == ExportSkeletonPose.FirstFrame) Capture(motion, joints, true);
                Capture(motion, joints, false);
            }
            return motion;
        }

        /// <summary>The joints to write, parents first: the actor's skeleton (its entities without meshes), or the root
        /// and the bones bound to its humanoid.</summary>
        private static List<Entity> SelectJoints(Entity root, ExportOptions options, out List<string> names) {
            var humanoid = root.GetComponentInChildren<HumanoidComponent>();
            // Maps each bound bone entity's guid to its humanoid bone name; with no humanoid the
            // map is empty, so the HumanoidBones target keeps only the root.
            var boneNames = humanoid?.boneGuids.ToDictionary(p => p.Value, p => p.Key.ToString()) ?? new Dictionary<Guid, string>();
            var joints = root.GetHierarchy().Where(e => e == root || (options.SkeletonTarget == ExportSkeletonTarget.HumanoidBones
                ? boneNames.ContainsKey(e.guid)
                : !e.GetComponents<MeshBaseComponent>().Any())).ToList();
            // The humanoid bone name is used only when the naming set asks for it and the joint is
            // bound to a bone; otherwise the entity's name.
            names = joints.Select(j => options.NamingSet == ExportSkeletonNamingSet.HumanoidBones && boneNames.TryGetValue(j.guid, out var bone) ? bone : j.name).ToList();
            return joints;
        }

        private static Entity Ancestor(Entity joint, List<Entity> joints) {
            // Skips entities that were not selected, such as a mesh between two bones, so a child
            // hangs from the nearest chosen joint.
            for (var parent = joint.parent; parent != null; parent = parent.parent)
                if (joints.Contains(parent)) return parent;
            return null;
        }

        private static void Capture(SampledMotion motion, List<Entity> joints, bool asRest) {
            var worldPositions = joints.Select(j => j.transform.position).ToArray();
            var worldRotations = joints.Select(j => j.transform.rotation).ToArray();
            var localPositions = new Vector3[joints.Count];
            var localRotations = new Quaternion[joints.Count];
            for (var i = 0; i < joints.Count; i++) {
                var parent = motion.ParentIndices[i];
                // A joint without a selected parent keeps its world transform as its local one.
                if (parent < 0) {
                    localPositions[i] = worldPositions[i];
                    localRotations[i] = worldRotations[i];
                    continue;
                }
                // The offset from the parent is rotated into the parent's frame: a parent at
                // (0,1,0) turned 90° about Y with a child at (1,1,0) gives (0,0,1). The local
                // rotation is normalised to keep rounding drift out.
                var inverse = Quaternion.Inverse(worldRotations[parent]);
                localPositions[i] = Vector3.Transform(worldPositions[i] - worldPositions[parent], inverse);
                localRotations[i] = Quaternion.Normalize(inverse * worldRotations[i]);
            }
            // A rest capture replaces the rest arrays and adds no frame.
            if (asRest) {
                motion.RestPositions = localPositions;
                motion.RestRotations = localRotations;
                return;
            }
            // A frame capture appends local and world data together, so all four lists grow by one
            // per frame.
            motion.LocalPositions.Add(localPositions);
            motion.LocalRotations.Add(localRotations);
            motion.WorldPositions.Add(worldPositions);
            motion.WorldRotations.Add(worldRotations);
        }
    }
}
