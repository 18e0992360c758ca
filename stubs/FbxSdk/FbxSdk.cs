// Stand-in for the Autodesk FBX SDK's C# bindings (Autodesk.Fbx; not served): a scene of nodes with local
// translation and rotation, animation stacks, layers and curves, and an exporter that writes what it is given
// as an ASCII FBX 7 document (node tree, properties, curves and their connections), and an importer that reads
// such a document back into a scene. No binary writer or reader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Autodesk.Fbx
{
    public class FbxManager
    {
        public static FbxManager Create() => new FbxManager();
        public FbxIOPluginRegistry GetIOPluginRegistry() => new FbxIOPluginRegistry();
        public void Destroy() { }
    }

    /// <summary>The file writers: a writer's id is the file format an exporter is initialized with.</summary>
    public class FbxIOPluginRegistry
    {
        internal static readonly string[] Writers = { "FBX binary (*.fbx)", "FBX ascii (*.fbx)" };
        public int FindWriterIDByDescription(string description) => Array.IndexOf(Writers, description);
    }

    public abstract class FbxObject
    {
        private static long s_nextId = 1000;
        public long Id { get; } = System.Threading.Interlocked.Increment(ref s_nextId);
        public string Name { get; protected internal set; }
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
        internal FbxTime(long ticks) => Ticks = ticks;
        public static FbxTime FromSecondDouble(double seconds) => new FbxTime((long)Math.Round(seconds * TICKS_PER_SECOND));
        public double GetSecondDouble() => Ticks / (double)TICKS_PER_SECOND;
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
        public FbxAnimStack GetCurrentAnimationStack() => Stacks.FirstOrDefault();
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

        private readonly List<FbxNode> _children = new List<FbxNode>();

        public void AddChild(FbxNode child)
        {
            child.Parent = this;
            _children.Add(child);
        }

        public int GetChildCount() => _children.Count;
        public FbxNode GetChild(int index) => _children[index];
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
        public FbxDouble3 Get() => Value;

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
        public int GetMemberCount() => Layers.Count;
        public FbxAnimLayer GetMember(int index) => Layers[index];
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
        public int KeyGetCount() => Keys.Count;
        public FbxTime KeyGetTime(int index) => new FbxTime(Keys[index].time);
        public float KeyGetValue(int index) => Keys[index].value;
    }

    public class FbxExporter
    {
        private static readonly Dictionary<string, int> s_fileVersions = new() { ["FBX201400"] = 7400, ["FBX201600"] = 7500, ["FBX202000"] = 7700 };
        private string _path;
        private int _version = 7700;

        public static FbxExporter Create(FbxManager manager, string name) => new FbxExporter();

        /// <summary>Opens the file to write in a file format: a writer id of the plugin registry, -1 for the native (binary) one.</summary>
        public bool Initialize(string path, int fileFormat = -1)
        {
            _path = path;
            return fileFormat >= -1 && fileFormat < FbxIOPluginRegistry.Writers.Length
                && !string.IsNullOrEmpty(path) && Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(path)));
        }

        /// <summary>Sets the file version to write by its SDK name, such as "FBX201400" (FBX file version 7400).</summary>
        public bool SetFileExportVersion(string version)
        {
            if (!s_fileVersions.TryGetValue(version, out var number)) return false;
            _version = number;
            return true;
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

    /// <summary>Reads an ASCII FBX document as <see cref="FbxExporter"/> writes it: its models (with their local
    /// translation and rotation), take, layers and curves, joined by the document's connections.</summary>
    public class FbxImporter
    {
        private static readonly Regex s_object = new Regex(@"^(\w+): (-?\d+), ""\w+::([^""]*)""");
        private string _path;

        public static FbxImporter Create(FbxManager manager, string name) => new FbxImporter();

        public bool Initialize(string path)
        {
            _path = path;
            return File.Exists(path) && File.ReadLines(path).FirstOrDefault()?.StartsWith("; FBX") == true;
        }

        public bool Import(FbxScene scene)
        {
            if (_path == null) return false;
            var objects = new Dictionary<long, object>();
            var curveNodes = new Dictionary<long, (string name, FbxAnimLayer layer, FbxNode node, string property)>();
            var curveLinks = new List<(FbxAnimCurve curve, long curveNode, string channel)>();
            object current = null;
            string array = null;
            foreach (var line in File.ReadLines(_path).Select(l => l.Trim()))
            {
                var match = s_object.Match(line);
                if (match.Success)
                {
                    var (kind, id, name) = (match.Groups[1].Value, long.Parse(match.Groups[2].Value), match.Groups[3].Value);
                    current = kind switch
                    {
                        "Model" => new FbxNode(scene, name),
                        "AnimationStack" => FbxAnimStack.Create(scene, name),
                        "AnimationLayer" => FbxAnimLayer.Create(scene, name),
                        "AnimationCurve" => new FbxAnimCurve(""),
                        _ => null,
                    };
                    if (kind == "AnimationCurveNode") curveNodes[id] = (name, null, null, null);
                    if (current != null) objects[id] = current;
                }
                else if (line.StartsWith("P: ") && current is FbxNode node)
                {
                    var v = line.Split(',').Reverse().Take(3).Reverse().Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                    (line.StartsWith("P: \"Lcl Translation\"") ? node.LclTranslation : node.LclRotation).Set(new FbxDouble3(v[0], v[1], v[2]));
                }
                else if (line.StartsWith("KeyTime:") || line.StartsWith("KeyValueFloat:")) array = line.Split(':')[0];
                else if (line.StartsWith("a: ") && current is FbxAnimCurve curve)
                {
                    var values = line.Substring(3).Split(',');
                    for (var i = 0; i < values.Length; i++)
                        if (array == "KeyTime") curve.Keys.Add((long.Parse(values[i]), 0f));
                        else curve.Keys[i] = (curve.Keys[i].time, float.Parse(values[i], CultureInfo.InvariantCulture));
                }
                else if (line.StartsWith("C: "))
                {
                    var parts = line.Substring(3).Split(',').Select(x => x.Trim().Trim('"')).ToArray();
                    var (child, parent) = (long.Parse(parts[1]), long.Parse(parts[2]));
                    objects.TryGetValue(child, out var c);
                    objects.TryGetValue(parent, out var p);
                    if (c is FbxNode n) (p as FbxNode ?? scene.GetRootNode()).AddChild(n);
                    else if (c is FbxAnimLayer layer && p is FbxAnimStack stack) stack.AddMember(layer);
                    else if (c is FbxAnimCurve animCurve) curveLinks.Add((animCurve, parent, parts[3].Substring(2)));
                    else if (curveNodes.TryGetValue(child, out var cn))
                        curveNodes[child] = p is FbxAnimLayer l ? (cn.name, l, cn.node, cn.property) : (cn.name, cn.layer, (FbxNode)p, parts[3]);
                }
            }
            foreach (var (curve, curveNode, channel) in curveLinks)
            {
                var cn = curveNodes[curveNode];
                curve.Name = channel;
                var property = cn.property == cn.node.LclTranslation.Name ? cn.node.LclTranslation : cn.node.LclRotation;
                property.Curves[(cn.layer, channel)] = curve;
            }
            return true;
        }

        public void Destroy() => _path = null;
    }
}
