// Stand-in for the Autodesk FBX SDK's C# bindings (Autodesk.Fbx; not served): a scene of nodes with local
// translation and rotation, animation stacks, layers and curves, and an exporter that writes what it is given
// as an ASCII FBX 7 document (node tree, properties, curves and their connections). No binary writer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Fbx
{
    public class FbxManager
    {
        public static FbxManager Create() => new FbxManager();
        public void Destroy() { }
    }

    public abstract class FbxObject
    {
        private static long s_nextId = 1000;
        public long Id { get; } = System.Threading.Interlocked.Increment(ref s_nextId);
        public string Name { get; protected set; }
    }

    public struct FbxDouble3
    {
        public double X, Y, Z;
        public FbxDouble3(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    public readonly struct FbxTime
    {
        public const long TICKS_PER_SECOND = 46186158000L;
        public long Ticks { get; }
        private FbxTime(long ticks) => Ticks = ticks;
        public static FbxTime FromSecondDouble(double seconds) => new FbxTime((long)Math.Round(seconds * TICKS_PER_SECOND));
    }

    public class FbxScene : FbxObject
    {
        internal readonly List<FbxNode> Nodes = new List<FbxNode>();
        internal readonly List<FbxAnimStack> Stacks = new List<FbxAnimStack>();
        private readonly FbxNode _root;

        private FbxScene(string name)
        {
            Name = name;
            _root = new FbxNode(this, "RootNode", isRoot: true);
        }

        public static FbxScene Create(FbxManager manager, string name) => new FbxScene(name);
        public FbxNode GetRootNode() => _root;
    }

    public class FbxNode : FbxObject
    {
        public FbxNode Parent { get; private set; }
        public FbxPropertyDouble3 LclTranslation { get; }
        public FbxPropertyDouble3 LclRotation { get; }
        internal bool IsRoot { get; }

        internal FbxNode(FbxScene scene, string name, bool isRoot = false)
        {
            Name = name;
            IsRoot = isRoot;
            LclTranslation = new FbxPropertyDouble3("Lcl Translation", "T");
            LclRotation = new FbxPropertyDouble3("Lcl Rotation", "R");
            if (!isRoot) scene.Nodes.Add(this);
        }

        public static FbxNode Create(FbxScene scene, string name) => new FbxNode(scene, name);

        public void AddChild(FbxNode child) => child.Parent = this;
    }

    public class FbxPropertyDouble3
    {
        internal string Name { get; }
        internal string CurveNodeName { get; }
        internal FbxDouble3 Value { get; private set; }
        internal readonly Dictionary<(FbxAnimLayer layer, string channel), FbxAnimCurve> Curves = new Dictionary<(FbxAnimLayer, string), FbxAnimCurve>();

        internal FbxPropertyDouble3(string name, string curveNodeName)
        {
            Name = name;
            CurveNodeName = curveNodeName;
        }

        public void Set(FbxDouble3 value) => Value = value;

        /// <summary>The curve of one channel ("X", "Y" or "Z") in a layer, made when asked to.</summary>
        public FbxAnimCurve GetCurve(FbxAnimLayer layer, string channel, bool create)
        {
            if (!Curves.TryGetValue((layer, channel), out var curve) && create)
                Curves[(layer, channel)] = curve = new FbxAnimCurve(channel);
            return curve;
        }
    }

    public class FbxAnimStack : FbxObject
    {
        internal readonly List<FbxAnimLayer> Layers = new List<FbxAnimLayer>();
        private FbxAnimStack(string name) => Name = name;

        public static FbxAnimStack Create(FbxScene scene, string name)
        {
            var stack = new FbxAnimStack(name);
            scene.Stacks.Add(stack);
            return stack;
        }

        public void AddMember(FbxAnimLayer layer) => Layers.Add(layer);
    }

    public class FbxAnimLayer : FbxObject
    {
        private FbxAnimLayer(string name) => Name = name;
        public static FbxAnimLayer Create(FbxScene scene, string name) => new FbxAnimLayer(name);
    }

    public class FbxAnimCurve : FbxObject
    {
        internal readonly List<(long time, float value)> Keys = new List<(long, float)>();
        private bool _editing;

        internal FbxAnimCurve(string channel) => Name = channel;

        public void KeyModifyBegin() => _editing = true;
        public void KeyModifyEnd() => _editing = false;

        public int KeyAdd(FbxTime time)
        {
            if (!_editing) throw new InvalidOperationException("Keys are added between KeyModifyBegin and KeyModifyEnd.");
            Keys.Add((time.Ticks, 0f));
            return Keys.Count - 1;
        }

        public void KeySetValue(int index, float value) => Keys[index] = (Keys[index].time, value);
    }

    public class FbxExporter
    {
        private string _path;
        private int _version;

        public static FbxExporter Create(FbxManager manager, string name) => new FbxExporter();

        /// <summary>Opens the file to write; the version is the FBX file version number (such as 7400).</summary>
        public bool Initialize(string path, int version)
        {
            _path = path;
            _version = version;
            return !string.IsNullOrEmpty(path) && Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(path)));
        }

        public bool Export(FbxScene scene)
        {
            if (_path == null) return false;
            var text = new StringBuilder();
            var connections = new StringBuilder();
            string F(double v) => v.ToString("0.######", CultureInfo.InvariantCulture);
            text.Append($"; FBX {_version / 1000}.{_version / 100 % 10}.0 project file\n");
            text.Append($"FBXHeaderExtension:  {{\n\tFBXVersion: {_version}\n}}\n");
            text.Append("Objects:  {\n");
            foreach (var node in scene.Nodes)
            {
                text.Append($"\tModel: {node.Id}, \"Model::{node.Name}\", \"LimbNode\" {{\n\t\tProperties70:  {{\n");
                foreach (var p in new[] { node.LclTranslation, node.LclRotation })
                    text.Append($"\t\t\tP: \"{p.Name}\", \"{p.Name}\", \"\", \"A\",{F(p.Value.X)},{F(p.Value.Y)},{F(p.Value.Z)}\n");
                text.Append("\t\t}\n\t}\n");
                connections.Append($"\tC: \"OO\",{node.Id},{(node.Parent == null || node.Parent.IsRoot ? 0 : node.Parent.Id)}\n");
            }
            foreach (var stack in scene.Stacks)
            {
                text.Append($"\tAnimationStack: {stack.Id}, \"AnimStack::{stack.Name}\", \"\" {{\n\t}}\n");
                foreach (var layer in stack.Layers)
                {
                    text.Append($"\tAnimationLayer: {layer.Id}, \"AnimLayer::{layer.Name}\", \"\" {{\n\t}}\n");
                    connections.Append($"\tC: \"OO\",{layer.Id},{stack.Id}\n");
                    foreach (var node in scene.Nodes)
                    foreach (var p in new[] { node.LclTranslation, node.LclRotation })
                    {
                        var curves = p.Curves.Where(c => c.Key.layer == layer).ToList();
                        if (curves.Count == 0) continue;
                        var curveNodeId = node.Id * 10 + (p == node.LclTranslation ? 1 : 2);
                        text.Append($"\tAnimationCurveNode: {curveNodeId}, \"AnimCurveNode::{p.CurveNodeName}\", \"\" {{\n\t}}\n");
                        connections.Append($"\tC: \"OO\",{curveNodeId},{layer.Id}\n\tC: \"OP\",{curveNodeId},{node.Id}, \"{p.Name}\"\n");
                        foreach (var (key, curve) in curves)
                        {
                            text.Append($"\tAnimationCurve: {curve.Id}, \"AnimCurve::\", \"\" {{\n");
                            text.Append($"\t\tKeyTime: *{curve.Keys.Count} {{\n\t\t\ta: {string.Join(",", curve.Keys.Select(k => k.time))}\n\t\t}}\n");
                            text.Append($"\t\tKeyValueFloat: *{curve.Keys.Count} {{\n\t\t\ta: {string.Join(",", curve.Keys.Select(k => F(k.value)))}\n\t\t}}\n\t}}\n");
                            connections.Append($"\tC: \"OP\",{curve.Id},{curveNodeId}, \"d|{key.channel}\"\n");
                        }
                    }
                }
            }
            text.Append("}\nConnections:  {\n").Append(connections).Append("}\n");
            File.WriteAllText(_path, text.ToString());
            return true;
        }

        public void Destroy() => _path = null;
    }
}
