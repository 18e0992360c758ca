/*
 * Builds one JSON document per call from the options' current lists and serializes it as compact
 * UTF-8, optionally LZ4-pickled. Actor and Newton entries share the layout written by Actor and
 * differ only in the pose key, body or joints. Bones and Joints build those poses, and Pose reads
 * each entity's world position and rotation. The options are queried again on every frame, so
 * their lists may change between frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using Entities;
using Entities.Components;
using EntityTypes.Animation;
using K4os.Compression.LZ4;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalvorix.LiveStreamService
{
    /// <summary>A JSON frame of the scene: actors by humanoid bone (v3) or Newtons by every joint of their skeleton
    /// (v4, meshes left out), and characters by joint; world poses in metres. Optionally LZ4-compressed (pickled).</summary>
    public class JSONFrame : ILiveStreamFrame
    {
        private readonly IJSONLiveStreamOptions _options;
        private readonly bool _compress;

        public JSONFrame(IJSONLiveStreamOptions options, bool compress = false)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _compress = compress;
        }

        public byte[] CreateFrame(long timestampMs)
        {
            // Materialized first because its count picks the version, and the list is then
            // enumerated again for the newtons array.
            var newtons = _options.GetNewtonsToStream().ToList();
            // The version is 4 whenever any Newton is streamed and 3 otherwise. For example, two
            // actors and no Newtons give 3, and one Newton gives 4 even with actors present.
            var frame = new JObject
            {
                ["version"] = newtons.Count > 0 ? 4 : 3,
                ["fps"] = _options.GetExpectedStreamFPS(),
                ["scene"] = new JObject
                {
                    ["timestamp"] = timestampMs,
                    ["actors"] = new JArray(_options.GetActorsToStream().Select(a =>
                        Actor(a.Name, a.Color, a.ActorFrameMeta, a.ActorFrameDimensions, a.Blendshapes, "body", Bones(a.Humanoid)))),
                    ["newtons"] = new JArray(newtons.Select(n =>
                        Actor(n.Name, n.Color, n.ActorFrameMeta, n.ActorFrameDimensions, n.Blendshapes, "joints", Joints(n.Newton.entity.root.GetHierarchy().Where(e => !e.GetComponents<MeshBaseComponent>().Any()))))),
                    ["characters"] = new JArray(_options.GetCharactersToStream().Select(c => new JObject
                    {
                        ["name"] = c.Name,
                        ["joints"] = Joints(c.Joints),
                        ["blendshapes"] = JObject.FromObject(c.Blendshapes),
                    })),
                },
            };
            var bytes = Encoding.UTF8.GetBytes(frame.ToString(Formatting.None));
            // Pickled output is not plain JSON; the receiver must reverse it with
            // LZ4Pickler.Unpickle.
            return _compress ? LZ4Pickler.Pickle(bytes) : bytes;
        }

        /// <summary>
        /// Missing metadata gives all-false flags and missing dimensions give zeros. The color is
        /// sent as r, g, b only, without alpha. Blendshapes must not be null, because
        /// JObject.FromObject throws on null. That throw then reaches LiveStreamService's catch,
        /// and the frame is skipped.
        /// </summary>
        private static JObject Actor(string name, EntityTypes.Color.Color color, ActorFrameMetaData meta, ActorFrameDimensions dimensions,
            Dictionary<string, float> blendshapes, string poseKey, JToken pose) => new JObject
        {
            ["name"] = name,
            ["color"] = new JArray(color.r, color.g, color.b),
            ["meta"] = new JObject
            {
                ["isRecording"] = meta?.IsRecording ?? false,
                ["isPlayingNonRest"] = meta?.IsPlayingSeekingNonRest ?? false,
                ["isPlayingRest"] = meta?.IsPlayingSeekingRest ?? false,
                ["isStreaming"] = meta?.IsStreaming ?? false,
            },
            ["dimensions"] = new JObject { ["totalHeight"] = dimensions?.TotalHeight ?? 0f, ["legLength"] = dimensions?.LegLength ?? 0f },
            [poseKey] = pose,
            ["face"] = JObject.FromObject(blendshapes),
        };

        private static JObject Bones(HumanoidComponent humanoid)
        {
            var body = new JObject();
            // Walks every HumanBodyBone value, leaving out bones with no entity rather than
            // writing null. Keys are the enum names with a lower-case first letter, for example
            // LeftUpperArm becomes leftUpperArm. A null humanoid yields an empty body.
            foreach (HumanBodyBone bone in Enum.GetValues(typeof(HumanBodyBone)))
            {
                var entity = humanoid?.GetBoneEntity(bone);
                if (entity == null) continue;
                var name = bone.ToString();
                body[char.ToLowerInvariant(name[0]) + name.Substring(1)] = Pose(entity);
            }
            return body;
        }

        private static JArray Joints(IEnumerable<Entity> joints) => new JArray(joints.Select(j =>
        {
            var pose = Pose(j);
            // Parent is inserted first and name then goes in front of it, so each joint object
            // starts with name, parent. A joint without a parent gets a null parent.
            pose.AddFirst(new JProperty("parent", j.parent?.name));
            pose.AddFirst(new JProperty("name", j.name));
            return pose;
        }));

        /// <summary>
        /// Uses world position and rotation, while VMCFrame sends bones in local space.
        /// </summary>
        private static JObject Pose(Entity entity)
        {
            Vector3 p = entity.transform.position;
            Quaternion r = entity.transform.rotation;
            return new JObject
            {
                ["position"] = new JObject { ["x"] = p.X, ["y"] = p.Y, ["z"] = p.Z },
                ["rotation"] = new JObject { ["x"] = r.X, ["y"] = r.Y, ["z"] = r.Z, ["w"] = r.W },
            };
        }
    }
}
