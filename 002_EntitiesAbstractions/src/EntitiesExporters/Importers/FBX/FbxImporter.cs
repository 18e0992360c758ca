using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Threading.Tasks;
using Autodesk.Fbx;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Layers;
using Entities.Persistence;
using EntityTypes;

namespace EntitiesExporters.Importers.FBX {
    /// <summary>Reads an FBX file through the FBX SDK into a world of its own, as FbxWriter writes one: an entity per node
    /// under its parent node, posed by its local translation (centimetres) and rotation (Euler XYZ degrees,
    /// rotation = Rz·Ry·Rx), and the file's take as a clip of the first root keyed at each curve key.</summary>
    public class FbxImporter {
        private const float CM = 100f;

        public Task<World> ReadWorldAsync(string path, FbxImporterOptions options) => Task.Run(() => ReadWorld(path));

        private static World ReadWorld(string path) {
            var manager = FbxManager.Create();
            try {
                var scene = FbxScene.Create(manager, Path.GetFileNameWithoutExtension(path));
                var importer = Autodesk.Fbx.FbxImporter.Create(manager, "");
                if (!importer.Initialize(path) || !importer.Import(scene))
                    throw new InvalidDataException($"The FBX SDK could not read '{path}'.");
                importer.Destroy();

                var world = new World(scene.Name);
                var nodes = new List<(FbxNode node, Entity entity)>();
                AddChildren(scene.GetRootNode(), null, world, nodes);
                var stack = scene.GetCurrentAnimationStack();
                if (stack != null && world.RootEntities.Count > 0) {
                    var action = new TimeAction { name = stack.Name };
                    for (var i = 0; i < stack.GetMemberCount(); i++)
                        foreach (var (node, entity) in nodes) KeyNode(action, node, entity, stack.GetMember(i));
                    var clip = new AnimationClip(stack.Name, world.RootEntities[0].guid);
                    clip.AddLayer(new TimeActionInstanceLayer(action, TimeLong.zero));
                    world.AddClipPlayer(new ClipGroup(stack.Name, new[] { clip }));
                }
                return world;
            }
            finally {
                manager.Destroy();
            }
        }

        private static void AddChildren(FbxNode parentNode, Entity parent, World world, List<(FbxNode, Entity)> nodes) {
            for (var i = 0; i < parentNode.GetChildCount(); i++) {
                var node = parentNode.GetChild(i);
                var entity = new Entity(node.Name);
                if (parent == null) world.Add(entity);
                else entity.SetParent(parent);
                entity.transform.localPosition = ToVector3(node.LclTranslation.Get()) / CM;
                entity.transform.localRotation = FromEulerXYZ(ToVector3(node.LclRotation.Get()));
                nodes.Add((node, entity));
                AddChildren(node, entity, world, nodes);
            }
        }

        /// <summary>Keys the node's translation channels as they are, and its rotation (its three angle curves keyed at the
        /// same times) as a quaternion kept on the side of the previous key so that keys in between blend the short way.</summary>
        private static void KeyNode(TimeAction action, FbxNode node, Entity entity, FbxAnimLayer layer) {
            for (var c = 0; c < 3; c++) {
                var curve = node.LclTranslation.GetCurve(layer, "XYZ"[c].ToString(), false);
                for (var k = 0; k < (curve?.KeyGetCount() ?? 0); k++)
                    action.fCurves.GetOrAdd(TimeAction.CurvePath(entity.guid, TimeAction.POSITION_CHANNELS[c]))
                        .AddKey(new TimeLong(curve.KeyGetTime(k).GetSecondDouble()), curve.KeyGetValue(k) / CM);
            }

            var angles = new[] { node.LclRotation.GetCurve(layer, "X", false), node.LclRotation.GetCurve(layer, "Y", false), node.LclRotation.GetCurve(layer, "Z", false) };
            if (Array.Exists(angles, a => a == null)) return;
            var previous = entity.transform.localRotation;
            for (var k = 0; k < angles[0].KeyGetCount(); k++) {
                var q = FromEulerXYZ(new Vector3(angles[0].KeyGetValue(k), angles[1].KeyGetValue(k), angles[2].KeyGetValue(k)));
                if (Quaternion.Dot(q, previous) < 0f) q = -q;
                previous = q;
                float[] values = { q.X, q.Y, q.Z, q.W };
                var time = new TimeLong(angles[0].KeyGetTime(k).GetSecondDouble());
                for (var c = 0; c < 4; c++)
                    action.fCurves.GetOrAdd(TimeAction.CurvePath(entity.guid, TimeAction.ROTATION_CHANNELS[c])).AddKey(time, values[c]);
            }
        }

        private static Vector3 ToVector3(FbxDouble3 v) => new Vector3((float)v.X, (float)v.Y, (float)v.Z);

        private static Quaternion FromEulerXYZ(Vector3 degrees) {
            var r = degrees * (MathF.PI / 180f);
            return Quaternion.CreateFromAxisAngle(Vector3.UnitZ, r.Z) * Quaternion.CreateFromAxisAngle(Vector3.UnitY, r.Y) * Quaternion.CreateFromAxisAngle(Vector3.UnitX, r.X);
        }
    }
}
