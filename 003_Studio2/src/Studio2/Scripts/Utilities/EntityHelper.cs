/*
 * Converts mesh, math and color data between the entity model's System.Numerics-based types and
 * Unity types, in both directions. The main path is ConvertToUnity(meshName, meshComponent):
 * ReorderMeshComponent lays the mesh out with one vertex per triangle corner, grouped by material
 * so each material becomes a submesh. It records which source control point each new vertex came
 * from, and bone weights and blend shapes are then remapped through that record.
 * MapWedgesToFinalIndices rebuilds the same material-major ordering for per-corner data, so it
 * must stay in step with the loop in ReorderMeshComponent. Small helpers answer hierarchy
 * questions and take snapshots of world transforms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Entities;
using Entities.Abstractions.Helper;
using Entities.Components;
using EntityMathematics.Extensions;
using JetBrains.Annotations;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using BlendShapeChannel = EntityTypes.BlendShapes.BlendshapeChannel;
using EntityBoneWeight = EntityTypes.Bones.BoneWeight;
using EntityBoneWeight1 = EntityTypes.Bones.BoneWeight1;
using EntityColor = EntityTypes.Color.Color;
using Matrix4x4 = System.Numerics.Matrix4x4;
using Quaternion = System.Numerics.Quaternion;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;

namespace Studio2.Scripts.Utilities
{
    public static class EntityHelper
    {
        /// <summary>
        /// Maps X, Y, Z, W straight onto r, g, b, a with no range clamping.
        /// </summary>
        public static Color ConvertToUnityColor(this System.Numerics.Vector4 vector4) => new Color(vector4.X, vector4.Y, vector4.Z, vector4.W);
        public static Color ConvertToUnity(this EntityColor color) => new Color(color.r, color.g, color.b, color.a);
        public static UnityEngine.Vector2 ConvertToUnity(this Vector2 vector2) => new UnityEngine.Vector2(vector2.X, vector2.Y);
        public static UnityEngine.Vector3 ConvertToUnity(this Vector3 vector3) => new UnityEngine.Vector3(vector3.X, vector3.Y, vector3.Z);
        public static UnityEngine.Quaternion ConvertToUnity(this Quaternion quaternion) => new UnityEngine.Quaternion(quaternion.X, quaternion.Y, quaternion.Z, quaternion.W);
        /// <summary>
        /// Euler() yields a System.Numerics quaternion, which is then converted component by
        /// component.
        /// </summary>
        public static UnityEngine.Quaternion ConvertToUnityEuler(this Vector3 vector3) => vector3.Euler().ConvertToUnity();
        /// <summary>
        /// Unity's constructor takes columns, so the Numerics rows are passed as columns and the
        /// result is transposed. Element Mij lands at Unity m(i-1)(j-1), e.g. M14 at m03;
        /// ConvertToEntity reverses this exactly.
        /// </summary>
        public static UnityEngine.Matrix4x4 ConvertToUnity(this Matrix4x4 matrix) => new UnityEngine.Matrix4x4(
            new UnityEngine.Vector4(matrix.M11, matrix.M12, matrix.M13, matrix.M14),
            new UnityEngine.Vector4(matrix.M21, matrix.M22, matrix.M23, matrix.M24),
            new UnityEngine.Vector4(matrix.M31, matrix.M32, matrix.M33, matrix.M34),
            new UnityEngine.Vector4(matrix.M41, matrix.M42, matrix.M43, matrix.M44)).transpose;
        /// <summary>
        /// Copies the four fixed bone slots unchanged; indices and weights are not normalized or
        /// reordered here.
        /// </summary>
        public static BoneWeight ConvertToUnity(this EntityBoneWeight boneWeight) => new BoneWeight
        {
            boneIndex0 = boneWeight.boneIndex0,
            boneIndex1 = boneWeight.boneIndex1,
            boneIndex2 = boneWeight.boneIndex2,
            boneIndex3 = boneWeight.boneIndex3,

            weight0 = boneWeight.weight0,
            weight1 = boneWeight.weight1,
            weight2 = boneWeight.weight2,
            weight3 = boneWeight.weight3
        };

        /// <summary>
        /// Three cases. With null indices, or indices as long as the array, elements are copied in
        /// order and the indices are not read. Otherwise the indices pick elements, e.g. 4
        /// per-control-point UVs with corner indices {0,1,2,0,2,3} give 6 results. A null or empty
        /// source gives an empty array even when indices exist, which lets optional attributes such
        /// as UVs pass through as empty.
        /// </summary>
        public static UnityEngine.Vector2[] ConvertToUnity(Vector2[] array, int[] indices)
        {
            if (array == null || array.Length == 0)
            {
                return Array.Empty<UnityEngine.Vector2>();
            }
            var indexLength = indices?.Length ?? 0;
            var isSameLength = indices == null || array.Length == indexLength;
            var result = new UnityEngine.Vector2[indices?.Length ?? array.Length];
            for (var i = 0; i < result.Length; i++)
            {
                // An index outside the source array throws IndexOutOfRangeException, which
                // ConvertToUnity(meshName, ...) catches, logs and turns into a null mesh.
                var index = isSameLength ? i : indices[i];
                result[i] = array[index].ConvertToUnity();
            }
            return result;
        }

        /// <summary>
        /// Vector3 twin of the Vector2 overload above, with the same three cases for null, matching
        /// and differing index lengths.
        /// </summary>
        public static UnityEngine.Vector3[] ConvertToUnity(Vector3[] array, int[] indices)
        {
            if (array == null || array.Length == 0)
            {
                return Array.Empty<UnityEngine.Vector3>();
            }
            var indexLength = indices?.Length ?? 0;
            var isSameLength = indices == null || array.Length == indexLength;
            var result = new UnityEngine.Vector3[indices?.Length ?? array.Length];
            for (var i = 0; i < result.Length; i++)
            {
                var index = isSameLength ? i : indices[i];
                result[i] = array[index].ConvertToUnity();
            }
            return result;
        }

        /// <summary>
        /// Converts each matrix in order; a null array throws NullReferenceException.
        /// </summary>
        public static UnityEngine.Matrix4x4[] ConvertToUnity(Matrix4x4[] array)
        {
            var result = new UnityEngine.Matrix4x4[array.Length];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = array[i].ConvertToUnity();
            }
            return result;
        }

        public static BoneWeight[] ConvertToUnity(EntityBoneWeight[] array)
        {
            var result = new BoneWeight[array.Length];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = array[i].ConvertToUnity();
            }
            return result;
        }

        /// <summary>
        /// Carries a rebuilt mesh together with bone weights indexed to its vertices, because
        /// weights are applied only after the vertex layout is final. Later only one of the two
        /// weight arrays is used: boneWeights1 when it is non-empty, otherwise boneWeights.
        /// </summary>
        public class MeshOrderHelper
        {
            public Mesh mesh;
            public EntityBoneWeight1[] boneWeights1 = null;
            public EntityBoneWeight[] boneWeights = null;
        }

        /// <summary>
        /// Returns null when a single-material component lacks vertices or triangles; otherwise the
        /// mesh gets one submesh per material index. The material count is the highest index plus
        /// one, so indices {0, 2} produce three submeshes with submesh 1 empty. Triangle t owns
        /// corners 3t to 3t+2 of the triangle list.
        /// </summary>
        private static MeshOrderHelper ReorderMeshComponent(string meshName, IMeshComponent meshComponent)
        {
            var materialCount = 1;
            if (meshComponent.materialIndices != null)
            {
                materialCount = meshComponent.materialIndices.Max() + 1;
            }

            // Recalculate Normals is wron when normals are provided.
            var hasNormals = meshComponent.normals != null && meshComponent.normals.Length > 0;
            var hasUvs = meshComponent.uv != null && meshComponent.uv.Length > 0;
            // With no material indices the whole mesh becomes one submesh.
            if (materialCount == 1)
            {
                // If we have only one material, FBX IO is not populating materialIndices at all.
                if (meshComponent.vertices == null || meshComponent.triangles == null)
                {
                    // Special case to support the crappy FBX IO not saving empty attributes from our Entities.
                    return null;
                }
                // Each corner gets its own vertex, so the index buffer is the identity sequence,
                // e.g. 6 corners give {0,1,2,3,4,5}.
                var trianglesLength = meshComponent.triangles.Length;
                var triangles = new int[trianglesLength];
                for (var i = 0; i < trianglesLength; i++) triangles[i] = i;

                // indexFormat is set ahead of vertices and triangles because Unity rejects more
                // than 65535 vertices under 16-bit indices. The corner count decides the format
                // here because it equals the output vertex count.
                var singleMaterialMesh = new Mesh
                {
                    name = $"Single_material_{meshName}",
                    indexFormat = meshComponent.triangles.Length >= 65536 ? IndexFormat.UInt32 : IndexFormat.UInt16,
                    vertices = ConvertToUnity(meshComponent.vertices, meshComponent.triangles),
                    uv = ConvertToUnity(meshComponent.uv, meshComponent.triangles),
                    normals = ConvertToUnity(meshComponent.normals, meshComponent.triangles),
                    triangles = triangles
                };

                // When no normals exist they are computed from the final triangles; provided
                // normals are kept as given.
                if (!hasNormals)
                {
                    singleMaterialMesh.RecalculateNormals();
                }

                if (meshComponent.blendshapes != null)
                {
                    // Base positions are read back from the built mesh, so deltas are measured
                    // against the positions Unity stores. No reorder map is passed, so
                    // AddBlendShapes falls back to the component's own control-point-to-vertex
                    // map.
                    AddBlendShapes(singleMaterialMesh, meshComponent, singleMaterialMesh.vertices.Select(v => v.ConvertToEntity()).ToArray(), meshComponent.normals,
                        meshComponent.triangles);
                }

                // Bone weights pass through without remapping here; ConvertToUnity(meshName, ...)
                // resolves them through the triangle list when their length differs from the
                // corner count.
                return new MeshOrderHelper { mesh = singleMaterialMesh, boneWeights1 = meshComponent.boneWeights1, boneWeights = meshComponent.boneWeights };
            }

            // Every material from 0 to the maximum gets an entry, so empty submeshes still exist
            // and the lookups below never miss. One map holds triangle numbers per material; the
            // other holds the new vertex indices per submesh.
            Dictionary<int, List<int>> materialToUnityIndices = new(
                materialCount); // dictionary consisting of material id as key and list of indices as value
            Dictionary<int, List<int>> materialTrianglesMapping = new(materialCount);
            var trianglesCount = meshComponent.triangles.Length;
            for (var i = 0; i < materialCount; i++)
            {
                materialToUnityIndices.Add(i, new List<int>());
                materialTrianglesMapping.Add(i, new List<int>(trianglesCount));
            }

            // Buckets triangle numbers by material, keeping their original order; this
            // material-major order is what MapWedgesToFinalIndices reproduces.
            for (var i = 0; i < meshComponent.materialIndices.Length; i++)
            {
                var materialIndex = meshComponent.materialIndices[i];
                materialToUnityIndices[materialIndex].Add(i);
            }

            // Capacities are the corner count because each corner becomes one output vertex.
            var finalVertices = new List<Vector3>(trianglesCount);
            var finalIndices = new List<int>(trianglesCount);
            var finalUvs = new List<Vector2>(trianglesCount);
            var finalNormals = new List<Vector3>(trianglesCount);

            EntityBoneWeight1[] reorderedBoneWeights1 = null;
            if (meshComponent.boneWeights1 != null) reorderedBoneWeights1 = new EntityBoneWeight1[meshComponent.boneWeights1.Length];
            EntityBoneWeight[] reorderedBoneWeights = null;
            if (meshComponent.boneWeights != null) reorderedBoneWeights = new EntityBoneWeight[meshComponent.boneWeights.Length];

            var meshComponentUvs = meshComponent.uv;
            var meshComponentVertices = meshComponent.vertices;
            var meshComponentNormals = meshComponent.normals;

            // vertexIndexMap[v] is the source control point of new vertex v and is used to pull
            // bone weights. reorderMap is the inverse: it lists every new vertex made from one
            // control point and is used to spread blend shape deltas.
            var vertexIndexMap = new List<int>(trianglesCount);
            var reorderMap = new Dictionary<int, List<int>>();

            // Normals or UVs whose length matches the corner count are per corner and are read by
            // corner position j. Otherwise they are per control point and are read through the
            // corner's control point index.
            var normalsExist = meshComponentNormals?.Length == trianglesCount; // Check if wedge normals
            var uvExist = meshComponentUvs?.Length == trianglesCount; // Check if wedge uvs
            for (var i = 0; i < materialCount; i++)
            {
                var indices = materialToUnityIndices[i];
                foreach (var index in indices)
                {
                    // Example: with materialIndices {1, 0}, material 0 takes triangle 1 (corners 3
                    // to 5) into new vertices 0 to 2. Material 1 then takes triangle 0 (corners 0
                    // to 2) into new vertices 3 to 5.
                    var triangleIndex = index * 3;
                    var finalIndex = finalVertices.Count;
                    for (var j = triangleIndex; j < triangleIndex + 3; j++)
                    {
                        var vertexIndex = meshComponent.triangles[j];

                        finalVertices.Add(meshComponentVertices[vertexIndex]);

                        if (hasNormals)
                        {
                            var normalIndex = normalsExist ? j : vertexIndex;
                            finalNormals.Add(meshComponentNormals[normalIndex]);
                        }
                        else
                        {
                            // The placeholder keeps the normals array as long as the vertices;
                            // RecalculateNormals replaces it below.
                            finalNormals.Add(new Vector3(0, 1, 0));
                        }

                        // When no UVs exist nothing is added, and the mesh receives an empty UV
                        // array.
                        if (hasUvs)
                        {
                            var uvIndex = uvExist ? j : vertexIndex;
                            finalUvs.Add(meshComponentUvs[uvIndex]);
                        }

                        finalIndices.Add(finalIndex);
                        materialTrianglesMapping[i].Add(finalIndex);

                        vertexIndexMap.Add(vertexIndex);

                        // A control point used by k corners ends up with k new vertices listed
                        // here.
                        if (!reorderMap.ContainsKey(vertexIndex)) reorderMap.Add(vertexIndex, new List<int> { finalIndex });
                        else reorderMap[vertexIndex].Add(finalIndex);

                        finalIndex++;
                    }
                }
            }

            // remap blendweights
            if (meshComponent.boneWeights1 != null)
            {
                // The remap gives one weight entry per new vertex, copied from its source control
                // point, so the weight array matches the vertex count.
                reorderedBoneWeights1 = BoneRemapping1(meshComponent, vertexIndexMap);
            }
            if (meshComponent.boneWeights != null)
            {
                reorderedBoneWeights = BoneRemapping(meshComponent, vertexIndexMap);
            }

            var finalVerticesArray = finalVertices.ToArray();
            var finalNormalsArray = finalNormals.ToArray();

            var mesh = new Mesh
            {
                name = $"Multiple_materials_{meshName}",
                indexFormat = finalVertices.Count >= 65536 ? IndexFormat.UInt32 : IndexFormat.UInt16,
                vertices = ConvertToUnity(finalVerticesArray, null),
                triangles = finalIndices.ToArray(),
                uv = ConvertToUnity(finalUvs.ToArray(), null),
                normals = ConvertToUnity(finalNormalsArray, null),
                subMeshCount = materialCount
            };

            // SetTriangles replaces the flat list assigned above with one index list per submesh,
            // submesh i holding material i.
            for (var i = 0; i < materialCount; i++)
            {
                mesh.SetTriangles(materialTrianglesMapping[i], i);
            }

            if (!hasNormals)
            {
                mesh.RecalculateNormals();
            }

            if (meshComponent.blendshapes != null)
            {
                // The reorder map is passed so that deltas keyed by control point reach every new
                // vertex made from it. The original triangle list is as long as the new vertex
                // count, which sizes the delta arrays.
                AddBlendShapes(mesh, meshComponent, finalVerticesArray, finalNormalsArray, meshComponent.triangles, reorderMap);
            }
            
            return new MeshOrderHelper{mesh = mesh, boneWeights1 = reorderedBoneWeights1, boneWeights = reorderedBoneWeights};
        }

        /// <summary>
        /// Entry i is the weight of the control point that new vertex i came from; a control point
        /// beyond the source weight array throws.
        /// </summary>
        private static EntityBoneWeight1[] BoneRemapping1(IMeshComponent meshComponent, List<int> indexMap)
        {
            var boneWeights = new EntityBoneWeight1[indexMap.Count];
            var origBoneWeights = meshComponent.boneWeights1;
            for (var i = 0; i < boneWeights.Length; i++)
                boneWeights[i] = origBoneWeights[indexMap[i]];

            return boneWeights;
        }
        /// <summary>
        /// Same remap as BoneRemapping1, for the fixed four-bone weights.
        /// </summary>
        private static EntityBoneWeight[] BoneRemapping(IMeshComponent meshComponent, List<int> indexMap)
        {
            var boneWeights = new EntityBoneWeight[indexMap.Count];
            var origBoneWeights = meshComponent.boneWeights;
            for (var i = 0; i < boneWeights.Length; i++)
                boneWeights[i] = origBoneWeights[indexMap[i]];

            return boneWeights;
        }

        /// <summary>
        /// Adds one Unity blend shape frame per non-empty shape, named after its channel and keyed
        /// by the shape's frame weight, with delta arrays sized to the new vertex count. Position
        /// and normal diffs are addressed by control point and fanned out through reorderMap, or
        /// through the component's mapControlPointToVertices when none is passed. Per-corner
        /// normals go through the wedge map instead.
        /// </summary>
        private static void AddBlendShapes(Mesh mesh, IMeshComponent entityMeshComponent, Vector3[] vertices,
            Vector3[] normals, int[] indices,
            Dictionary<int, List<int>> reorderMap = null, Vector3[] tangents = null)
        {
            // Prep data for Unity
            UnityEngine.Vector3[] unityVertices = null;
            UnityEngine.Vector3[] unityNormals = null;

            // cachedReorderMap is resolved once, at the first non-empty shape, and is then reused
            // for all shapes.
            var cachedReorderMap = reorderMap;
            // A wedge map is built only for the multi-material layout. The single-material layout
            // keeps corners in their original order, so there corner indices already are vertex
            // indices.
            var wedgeMap = reorderMap != null ? MapWedgesToFinalIndices(entityMeshComponent) : null;

            var vertexLength = vertices.Length;
            // The original triangle list is as long as the new vertex count in both layouts.
            var triangleLength = indices?.Length ?? vertexLength;
            foreach (var entityBlendshape in entityMeshComponent.blendshapes)
            {
                foreach (var entityBlendshapeChannel in entityBlendshape.blendshapeChannels)
                {
                    // Get the damn shape count
                    if (entityBlendshapeChannel.numberOfShapes == 0) continue;
                    var shape = entityBlendshapeChannel.Shapes;

                    foreach (var blendshapeShape in shape)
                    {
                        if ((blendshapeShape?.vertices?.Length ?? 0) == 0) continue;

                        // Fucking instantiate the arrays when they are used so we don't saturate RAM for nothing
                        if (unityVertices == null)
                        {
                            unityVertices = new UnityEngine.Vector3[triangleLength];
                            unityNormals = new UnityEngine.Vector3[triangleLength];

                            cachedReorderMap ??= entityMeshComponent.mapControlPointToVertices;
                        }

                        // Reset them
                        for (var i = 0; i < triangleLength; i++)
                        {
                            // Each shape writes only the vertices it touches, so without zeroing,
                            // values from the previous shape would leak into this frame.
                            unityVertices[i] = UnityEngine.Vector3.zero;
                            unityNormals[i] = UnityEngine.Vector3.zero;
                        }

                        // Convert Blendshape data to Unity Mesh Blendshape data
                        // Note that data is relative to base pose
                        if (blendshapeShape.isAbsolute)
                        {
                            // Absolute shapes store target positions, so the delta is the target
                            // minus the new vertex's base position, e.g. target (1,2,0) over base
                            // (1,1,0) gives (0,1,0). Only positions are written; normal deltas
                            // stay zero.
                            for (var k = 0; k < blendshapeShape.numberOfDiffPoints; k++)
                            {
                                //not actually an index, but more a number.
                                var index = blendshapeShape.GetDiffIndexToVertexIndex(k);
                                // Diff points whose control point is missing from the map are
                                // skipped.
                                if (cachedReorderMap.ContainsKey(index))
                                {
                                    foreach (var i in cachedReorderMap[index])
                                        unityVertices[i] =
                                            (blendshapeShape.vertices[k] - vertices[i]).ConvertToUnity();
                                }
                            }
                        }
                        else
                        {
                            // Relative shapes already hold offsets, which are copied unchanged to
                            // every vertex made from the control point.
                            for (var k = 0; k < blendshapeShape.numberOfDiffPoints; k++)
                            {
                                //not actually an index, but more a number.
                                var index = blendshapeShape.GetDiffIndexToVertexIndex(k);
                                if (cachedReorderMap.ContainsKey(index))
                                {
                                    foreach (var i in cachedReorderMap[index])
                                        unityVertices[i] = blendshapeShape.vertices[k].ConvertToUnity();
                                }
                            }

                            // When mesh normals are per corner, the normal diff indices are corner
                            // positions. They are mapped through the wedge map in the
                            // multi-material layout and used as they are otherwise.
                            if (entityMeshComponent.normals?.Length == triangleLength)
                            {
                                for (var k = 0; k < blendshapeShape.numberOfDiffNormals; k++)
                                {
                                    var index = blendshapeShape.GetDiffIndexToNormalIndex(k);
                                    unityNormals[wedgeMap?[index] ?? index] = blendshapeShape.normals[k].ConvertToUnity();
                                }
                            }
                            else
                            {
                                // Normals stored per control point fan out through the reorder
                                // map, like the positions above.
                                for (var k = 0; k < blendshapeShape.numberOfDiffNormals; k++)
                                {
                                    var index = blendshapeShape.GetDiffIndexToNormalIndex(k);
                                    if (cachedReorderMap.ContainsKey(index))
                                    {
                                        foreach (var i in cachedReorderMap[index])
                                            unityNormals[i] = blendshapeShape.normals[k].ConvertToUnity();
                                    }
                                }
                            }
                        }
                        // Tangent deltas are passed as null.
                        mesh.AddBlendShapeFrame(entityBlendshapeChannel.name, blendshapeShape.frameWeight, unityVertices,
                            unityNormals, null);
                    }
                }
            }
        }

        /// <summary>
        /// Returns, for each original corner, the new vertex index that ReorderMeshComponent gives
        /// it, found by replaying the same material-major loop; e.g. materialIndices {1, 0} give
        /// {3,4,5,0,1,2}. Any change to the ordering in ReorderMeshComponent has to be mirrored
        /// here.
        /// </summary>
        private static int[] MapWedgesToFinalIndices(IMeshComponent meshComponent)
        {
            var materialIndices = meshComponent.materialIndices;
            var map = new int[meshComponent.triangles.Length];
            var materialCount = materialIndices.Max() + 1;
            var finalIndex = 0;
            for (var m = 0; m < materialCount; m++)
            {
                for (var t = 0; t < materialIndices.Length; t++)
                {
                    if (materialIndices[t] != m) continue;
                    for (var j = t * 3; j < t * 3 + 3; j++) map[j] = finalIndex++;
                }
            }
            return map;
        }

        /// <summary>
        /// Builds the finished Unity mesh in order: layout, bounds, bind poses, skin weights, then
        /// tangents, which come last because they depend on the final normals and UVs. Returns null
        /// for a null component, for a single-material component without vertices or triangles, and
        /// for any exception, which is logged.
        /// </summary>
        [ItemCanBeNull]
        public static Mesh ConvertToUnity(string meshName, IMeshComponent meshComponent)
        {
            if (meshComponent is null) return null;
            try
            {
                var orderHelper = ReorderMeshComponent(meshName, meshComponent);
                if (orderHelper?.mesh == null) return null;

                orderHelper.mesh.RecalculateBounds();
                // A component without bind poses leaves bindposes null.
                orderHelper.mesh.bindposes = meshComponent.bindPoses?.Select(ConvertToUnity).ToArray();

                // Bind pose build for boneweights1
                if (orderHelper.boneWeights1 != null && orderHelper.boneWeights1.Length > 0)
                {
                    // Variable-length weights are flattened into a per-vertex count list plus one
                    // combined weight list, the pair that SetBoneWeights takes.
                    var vertexCount = orderHelper.mesh.vertexCount;
                    var bonesPerVertex = new List<byte>(vertexCount);
                    var boneWeights1 = new List<UnityEngine.BoneWeight1>(vertexCount);
                    var orderHelperBoneWeightLength = orderHelper.boneWeights1.Length;
                    // Weights already remapped per new vertex match the corner count and are read
                    // by vertex index. Per-control-point weights from the single-material layout
                    // are looked up through that vertex's control point in the triangle list.
                    var orderHelperIsSameLength = orderHelperBoneWeightLength == meshComponent.triangles.Length;
                    for (var i = 0; i < vertexCount; i++)
                    {
                        var index = orderHelperIsSameLength ? i : meshComponent.triangles[i];
                        var bonesCount = (byte)(orderHelper.boneWeights1[index].indices?.Length ?? 0);
                        for (var j = 0; j < bonesCount; j++)
                        {
                            boneWeights1.Add(new UnityEngine.BoneWeight1
                            {
                                boneIndex = orderHelper.boneWeights1[index].indices[j],
                                weight = orderHelper.boneWeights1[index].weights[j]
                            });
                        }

                        // Weird but was what was worked in Unity Transformer 2
                        if (bonesCount > 0)
                        {
                            bonesPerVertex.Add(bonesCount);
                        }
                        else
                        {
                            // A vertex with no weights gets full weight on bone 0, so each vertex
                            // adds at least one entry and the counts stay aligned with the flat
                            // list.
                            boneWeights1.Add(new UnityEngine.BoneWeight1 { boneIndex = 0, weight = 1 });
                            bonesPerVertex.Add(1);
                        }
                    }
                    orderHelper.mesh.SetBoneWeights(new NativeArray<byte>(bonesPerVertex.ToArray(), Allocator.Temp),
                        new NativeArray<UnityEngine.BoneWeight1>(boneWeights1.ToArray(), Allocator.Temp));
                }
                else
                {
                    // Without variable-length weights the fixed four-bone weights are used, or
                    // null when the component has none.
                    orderHelper.mesh.boneWeights = orderHelper.boneWeights?.Select(ConvertToUnity).ToArray();
                }

                orderHelper.mesh.RecalculateTangents();
                return orderHelper.mesh;
            }
            catch (Exception e)
            {
                // Failures are logged with the component and reported as a null mesh rather than
                // thrown.
                Entities.Abstractions.Helper.Logger.GetLogger<IMeshComponent>().Error(e, "Failed to convert {MeshComponent} to a Unity mesh", meshComponent);
                return null;
            }
        }

        /// <summary>
        /// The conversions from here on go the reverse way, from Unity back to System.Numerics and
        /// entity types.
        /// </summary>
        public static Vector2 ConvertToEntity(this UnityEngine.Vector2 vector2) => new Vector2(vector2.x, vector2.y);
        public static Vector3 ConvertToEntity(this UnityEngine.Vector3 vector3) => new Vector3(vector3.x, vector3.y, vector3.z);
        public static Quaternion ConvertToEntity(this UnityEngine.Quaternion quaternion) => new Quaternion(quaternion.x, quaternion.y, quaternion.z, quaternion.w);
        public static Vector3 ConvertToEntityEuler(this UnityEngine.Quaternion quaternion) => new Quaternion(quaternion.x, quaternion.y, quaternion.z, quaternion.w).ToEuler();
        /// <summary>
        /// Unity element mRC becomes Numerics M(R+1)(C+1), the inverse of
        /// ConvertToUnity(Matrix4x4).
        /// </summary>
        public static Matrix4x4 ConvertToEntity(this UnityEngine.Matrix4x4 matrix) => new Matrix4x4(
            matrix.m00, matrix.m01, matrix.m02, matrix.m03,
            matrix.m10, matrix.m11, matrix.m12, matrix.m13,
            matrix.m20, matrix.m21, matrix.m22, matrix.m23,
            matrix.m30, matrix.m31, matrix.m32, matrix.m33);

        /// <summary>
        /// Returns a field-by-field copy as the same Unity type.
        /// </summary>
        public static UnityEngine.BoneWeight ConvertToEntity(this UnityEngine.BoneWeight boneWeight) => new UnityEngine.BoneWeight
        {
            boneIndex0 = boneWeight.boneIndex0,
            boneIndex1 = boneWeight.boneIndex1,
            boneIndex2 = boneWeight.boneIndex2,
            boneIndex3 = boneWeight.boneIndex3,

            weight0 = boneWeight.weight0,
            weight1 = boneWeight.weight1,
            weight2 = boneWeight.weight2,
            weight3 = boneWeight.weight3
        };

        public static EntityColor ConvertToEntity(this UnityEngine.Color color) => new EntityColor(color.r, color.g, color.b, color.a);

        /// <summary>
        /// Reports whether entry sits somewhere below root. Root itself counts as false, IsChildOf
        /// on root returns true at once, and otherwise each child subtree is searched depth-first.
        /// Answers are cached per root only, so a cache should be reused only for the same entry; a
        /// root already cached returns at once without revisiting its subtree.
        /// </summary>
        public static bool RecursiveIsEntryChildOf(Entity entry, Entity root, ref Dictionary<Entity, bool> cache)
        {
            if (cache.ContainsKey(root)) return cache[root];

            if (entry == root)
            {
                cache[root] = false;
                return false;
            }

            if (entry.IsChildOf(root))
            {
                cache[root] = true;
                return true;
            }

            foreach (var childRoot in root.children)
            {
                if (RecursiveIsEntryChildOf(entry, childRoot, ref cache))
                {
                    cache[root] = true;
                    return true;
                }
            }

            cache[root] = false;
            return false;
        }

        /// <summary>
        /// Snapshot of an entity's world position, world rotation and lossy scale, read once at
        /// construction; later changes to the entity are not reflected.
        /// </summary>
        public struct EntityTransform
        {
            public Vector3 Position { get; private set; }
            public Quaternion Rotation { get; private set; }
            public Vector3 Scale { get; private set; }

            public EntityTransform(Entity entity)
            {
                Position = entity.transform.GetWorldPosition();
                Rotation = entity.transform.GetWorldRotation();
                Scale = entity.transform.lossyScale;
            }
        }
    }
}
