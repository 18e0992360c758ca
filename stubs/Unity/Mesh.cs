// Stands in for UnityEngine.Mesh, BoneWeight, BoneWeight1 and Rendering.IndexFormat: a mesh holds its
// vertices, triangles (per sub-mesh), UVs, normals, skin weights and blend shapes, and recalculates its
// bounds and normals from them.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    [Serializable]
    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    [Serializable]
    public struct BoneWeight1
    {
        public int boneIndex;
        public float weight;
    }

    public sealed class Mesh : Object
    {
        readonly List<int[]> subMeshes = new List<int[]> { Array.Empty<int>() };
        readonly Dictionary<int, Vector2[]> uvChannels = new Dictionary<int, Vector2[]>();
        readonly List<(string name, float weight, Vector3[] deltaVertices)> blendShapes = new List<(string, float, Vector3[])>();
        byte[] bonesPerVertex = Array.Empty<byte>();
        BoneWeight1[] allBoneWeights = Array.Empty<BoneWeight1>();

        public IndexFormat indexFormat { get; set; }
        /// <summary>
        /// The getter hands back the stored array itself, so writing into mesh.vertices[i] changes
        /// the mesh. Unity returns a copy that has to be assigned back, and the other array
        /// properties here behave the same way.
        /// </summary>
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public Vector2[] uv { get => uvChannels.TryGetValue(0, out var u) ? u : Array.Empty<Vector2>(); set => uvChannels[0] = value; }
        public Matrix4x4[] bindposes { get; set; } = Array.Empty<Matrix4x4>();
        /// <summary>Fills the list with the bind poses (cleared first), as Unity does.</summary>
        public void GetBindposes(System.Collections.Generic.List<Matrix4x4> list) { list.Clear(); list.AddRange(bindposes); }
        public Bounds bounds { get; set; }
        public int vertexCount => vertices.Length;
        /// <summary>
        /// Assigning triangles does not recalculate bounds here, and neither does SetTriangles.
        /// Unity recalculates the bounding volume on both by default, so here call
        /// RecalculateBounds yourself.
        /// </summary>
        public int[] triangles { get => subMeshes.SelectMany(s => s).ToArray(); set { subMeshes.Clear(); subMeshes.Add(value); } }
        public int subMeshCount
        {
            get => subMeshes.Count;
            set { while (subMeshes.Count < value) subMeshes.Add(Array.Empty<int>()); if (value < subMeshes.Count) subMeshes.RemoveRange(value, subMeshes.Count - value); }
        }

        public BoneWeight[] boneWeights
        {
            get => Enumerable.Range(0, bonesPerVertex.Length).Select(Weight).ToArray();
            set
            {
                bonesPerVertex = value.Select(w => (byte)(new[] { w.weight0, w.weight1, w.weight2, w.weight3 }.Count(x => x > 0))).ToArray();
                allBoneWeights = value.SelectMany(w => new[] { (w.boneIndex0, w.weight0), (w.boneIndex1, w.weight1), (w.boneIndex2, w.weight2), (w.boneIndex3, w.weight3) }
                    .Where(p => p.Item2 > 0).Select(p => new BoneWeight1 { boneIndex = p.Item1, weight = p.Item2 })).ToArray();
            }
        }

        BoneWeight Weight(int vertex)
        {
            var start = bonesPerVertex.Take(vertex).Sum(b => b);
            var w = allBoneWeights.Skip(start).Take(Math.Min(4, (int)bonesPerVertex[vertex])).ToArray();
            BoneWeight1 At(int i) => i < w.Length ? w[i] : default;
            return new BoneWeight
            {
                boneIndex0 = At(0).boneIndex, boneIndex1 = At(1).boneIndex, boneIndex2 = At(2).boneIndex, boneIndex3 = At(3).boneIndex,
                weight0 = At(0).weight, weight1 = At(1).weight, weight2 = At(2).weight, weight3 = At(3).weight,
            };
        }

        public void SetTriangles(int[] triangles, int submesh) => subMeshes[submesh] = triangles;
        public void SetTriangles(System.Collections.Generic.List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);
        public void SetUVs(int channel, Vector2[] uvs) => uvChannels[channel] = uvs;
        public void SetUVs(int channel, List<Vector2> uvs) => uvChannels[channel] = uvs.ToArray();
        public void SetBoneWeights(NativeArray<byte> bonesPerVertex, NativeArray<BoneWeight1> weights)
        {
            this.bonesPerVertex = bonesPerVertex.ToArray();
            allBoneWeights = weights.ToArray();
        }
        public NativeArray<byte> GetBonesPerVertex() => new NativeArray<byte>(bonesPerVertex, Allocator.Temp);
        public NativeArray<BoneWeight1> GetAllBoneWeights() => new NativeArray<BoneWeight1>(allBoneWeights, Allocator.Temp);
        /// <summary>The index of the named blend shape, or -1.</summary>
        public int GetBlendShapeIndex(string blendShapeName) => blendShapes.FindIndex(b => b.name == blendShapeName);
        /// <summary>
        /// The delta normals and delta tangents are ignored. Each call adds a separate shape, even
        /// under a name already present. Unity adds the frame to the existing shape of that name.
        /// </summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
            => blendShapes.Add((shapeName, frameWeight, deltaVertices));

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>Each vertex's normal is the normalized sum of its triangles' face normals.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            var t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                var face = Vector3.Cross(vertices[t[i + 1]] - vertices[t[i]], vertices[t[i + 2]] - vertices[t[i]]);
                n[t[i]] += face; n[t[i + 1]] += face; n[t[i + 2]] += face;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }

        /// <summary>Tangents are not kept: nothing here shades.</summary>
        public void RecalculateTangents() { }
    }
}
