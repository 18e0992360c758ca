/*
 * Exports one take of a two-joint skeleton to BVH, CSV, FBX and glTF and checks the files against
 * values known from the setup. The constructor builds an Actor with a child Leg, moves the actor's
 * x position from 0 to 1 over one second and holds the leg at a fixed rotation. Every export runs
 * at 10 frames per second into a directory unique to this instance, which Dispose deletes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Layers;
using Entities.Helper;
using Entities.Persistence;
using Entities.Exporters;
using Entities.Exporters.FBX;
using Entities.Exporters.FBX.Enumerables;
using EntitiesExporters.Export;
using EntitiesExporters.FbxSdkWrapper;
using EntitiesExporters.Helper;
using StudioRuntimes.Utilities;
using EntityTypes;
using Xunit;

namespace Studio.Tests.Animation
{
    public class ExportTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "studio-export-" + Guid.NewGuid());
        private readonly World _world = new World();
        private readonly Entity _actor = new Entity("Actor");
        private readonly Entity _leg = new Entity("Leg");
        private readonly Quaternion _legRotation = Quaternion.CreateFromYawPitchRoll(0.4f, 0.3f, 0.2f);

        public ExportTests()
        {
            _leg.SetParent(_actor);
            // Half a metre below the parent, which BVH writes as OFFSET 0 -50 0.
            _leg.transform.localPosition = new Vector3(0, -0.5f, 0);
            _world.Add(_actor);
            var action = new TimeAction();
            var x = action.fCurves.GetOrAdd(TimeAction.CurvePath(_actor.guid, "localPosition.x"));
            x.AddKey(TimeLong.zero, 0f);
            x.AddKey(new TimeLong(1.0), 1f);
            float[] q = { _legRotation.X, _legRotation.Y, _legRotation.Z, _legRotation.W };
            // q and ROTATION_CHANNELS are paired by index, so q's X, Y, Z, W order must match the
            // channel order.
            for (var i = 0; i < 4; i++) action.fCurves.GetOrAdd(TimeAction.CurvePath(_leg.guid, TimeAction.ROTATION_CHANNELS[i])).AddKey(TimeLong.zero, q[i]);
            var clip = new ActorClip("walk", _actor.guid);
            clip.AddLayer(new TimeActionInstanceLayer(action, TimeLong.zero));
            _world.AddClipPlayer(new ClipGroup("take", new[] { clip }));
        }

        public void Dispose() { if (Directory.Exists(_dir)) Directory.Delete(_dir, true); }

        private string Export(ExportFormats format, ExportOptions options = null)
        {
            options ??= new ExportOptions();
            options.Format = format;
            // 10 fps over the one-second clip samples frames 0 to 10, which is 11 frames, as the
            // BVH, CSV and FBX tests expect.
            options.Framerate = 10;
            var task = new ExportTask { ExportDirectory = _dir, FileName = "walk", ClipGuidsToExport = new[] { _world.clipPlayers[0].guid }, Options = options };
            // One clip is exported, so exactly one file must come back, with a log file beside it.
            var file = Assert.Single(ClipExporter.Export(_world, task));
            Assert.True(File.Exists(task.GeneratedLogFilePath));
            return file;
        }

        [Fact]
        public void A_BVH_export_reads_back_as_the_clip_sampled_at_the_frame_rate()
        {
            var lines = File.ReadAllLines(Export(ExportFormats.BVH));

            Assert.Equal(new[] { "ROOT Actor", "JOINT Leg" }, lines.Where(l => l.Contains("ROOT") || l.Contains("JOINT")).Select(l => l.Trim()));
            Assert.Contains("OFFSET 0 -50 0", lines.Select(l => l.Trim()));
            Assert.Equal("Frames: 11", lines.First(l => l.StartsWith("Frames")));
            // Motion rows start two lines after the Frames line; row 5 is at 0.5 s, where the
            // actor's x is halfway to 1, which is 50 cm.
            var frame5 = lines[Array.IndexOf(lines, "Frames: 11") + 2 + 5].Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(50f, frame5[0], 3);
            // The first six values are the root's position and rotation channels; the last three
            // are the leg's rotations, turned into radians.
            var r = frame5.Skip(6).Select(d => d * MathF.PI / 180f).ToArray();
            var v = new Vector3(0.3f, 0.5f, 0.7f);
            // Applying Y, then X, then Z rebuilds the leg rotation as Rz·Rx·Ry from the Z, X, Y
            // channels; comparing a rotated vector avoids the q versus -q ambiguity of comparing
            // quaternions.
            var fromBvh = Vector3.Transform(Vector3.Transform(Vector3.Transform(v, Quaternion.CreateFromAxisAngle(Vector3.UnitY, r[2])),
                Quaternion.CreateFromAxisAngle(Vector3.UnitX, r[1])), Quaternion.CreateFromAxisAngle(Vector3.UnitZ, r[0]));
            Assert.True(Vector3.Distance(Vector3.Transform(v, _legRotation), fromBvh) < 1e-4f);
            // Exporting must leave the actor's own position where it was.
            Assert.Equal(Vector3.Zero, _actor.transform.localPosition);
        }

        [Fact]
        public void A_CSV_export_writes_the_chosen_quantities_per_joint()
        {
            var lines = File.ReadAllLines(Export(ExportFormats.CSV, new ExportOptions { CSVPosition = false, CSVVelocity = true }));

            Assert.Equal("time,Actor.velocity.x,Actor.velocity.y,Actor.velocity.z,Leg.velocity.x,Leg.velocity.y,Leg.velocity.z", lines[0]);
            // A header plus 11 frames.
            Assert.Equal(12, lines.Length);
            // Row 4 is at 0.3 s: the actor has an x velocity of 1, and so does the leg, which it
            // carries.
            Assert.StartsWith("0.3,1,0,0,1,", lines[4]);
        }

        [Fact]
        public void FBX_and_glTF_exports_carry_the_skeleton_and_its_curves()
        {
            var fbx = File.ReadAllText(Export(ExportFormats.FBX));
            var gltf = SharpGLTF.Schema2.ModelRoot.Load(Export(ExportFormats.GLTF));

            Assert.Contains("\"Model::Leg\"", fbx);
            Assert.Contains("KeyTime: *11", fbx);
            // FBX_2014 maps to file version 7400; ASCII makes the header searchable as text.
            Assert.Contains("FBXVersion: 7400", File.ReadAllText(Export(ExportFormats.FBX, new ExportOptions { FbxFileFormat = FbxFileFormat.Ascii, FbxFileVersion = FbxFileVersion.FBX_2014 })));
            Assert.Equal(new[] { "Actor", "Leg" }, gltf.LogicalNodes.Select(n => n.Name));
            Assert.Equal(4, gltf.LogicalAnimations[0].Channels.Count());
        }
    
        [Fact]
        public void Export_choices_offered_follow_the_format_and_plan()
        {
            Assert.Equal(ExportFormats.GLTF, FBXExporterHelper.GetExportFormat("GLTF"));
            Assert.True(ExportFormats.CSV.GetExportOptionInfo().IsAdvanced);
            Assert.False(ExportFormats.BVH.GetExportOptionInfo().IsAdvanced);
            Assert.Equal(new[] { "Scene" }, new ExportSkeletonPoseEnumerable(ExportFormats.CSV).Select(o => o.Name));
            Assert.Equal(ExportSkeletonPose.FirstFrame, ExportSkeletonPoseEnumerable.GetExportPreset("First frame"));
            var options = new ExportOptions();
            // A take with a clip gives no warnings, and an empty one does.
            Assert.Null(_world.clipPlayers[0].GetExportWarnings(options));
            Assert.NotNull(new ClipGroup("empty", new AnimationClip[0]).GetExportWarnings(options));
            Assert.True(ExportOptionsHelper.AreDefaultOptions(options));
            // Any change from the defaults, here the naming set, makes AreDefaultOptions false.
            options.NamingSet = ExportSkeletonNamingSet.HumanoidBones;
            Assert.False(ExportOptionsHelper.AreDefaultOptions(options));
            Assert.True(ExportOptionsHelper.WillRetargetNewtonSkeleton(options));
        }
    }
}
