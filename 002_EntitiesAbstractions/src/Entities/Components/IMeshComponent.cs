/*
 * Declares what a mesh component exposes: geometry arrays, skinning data, blend shapes and
 * transparency. It also declares events for changes to several of these parts, each carrying the
 * new value.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using EntityTypes.BlendShapes;
using EntityTypes.Bones;
using EntityTypes.Color;

namespace Entities.Components {
    /// <summary>A mesh: geometry, skinning and blend shapes, with an event per part that changes.</summary>
    public interface IMeshComponent {
        Vector3[] vertices { get; set; }
        Vector3[] normals { get; set; }
        Vector2[] uv { get; set; }
        int[] triangles { get; set; }
        int[] materialIndices { get; set; }
        BoneWeight[] boneWeights { get; set; }
        /// <summary>
        /// Two forms of skin weights are declared side by side, but only boneWeights has a change
        /// event.
        /// </summary>
        BoneWeight1[] boneWeights1 { get; set; }
        Matrix4x4[] bindPoses { get; set; }
        Blendshape[] blendshapes { get; set; }
        /// <summary>
        /// Read-only, unlike the geometry arrays, so callers cannot replace the control-point map.
        /// </summary>
        Dictionary<int, List<int>> mapControlPointToVertices { get; }
        TransformComponent[] bones { get; }
        TransformComponent rootBone { get; }
        bool IsSkinnedMesh { get; }
        Alpha alpha { get; set; }

        /// <summary>
        /// No events are declared for materialIndices, boneWeights1, blendshapes, alpha or the
        /// control-point map.
        /// </summary>
        event EventHandler<Vector2[]> onUvChanged;
        event EventHandler<Vector3[]> onNormalsChanged;
        event EventHandler<int[]> onTrianglesChanged;
        event EventHandler<Vector3[]> onVerticesChanged;
        event EventHandler<Matrix4x4[]> onBindPosesChanged;
        event EventHandler<BoneWeight[]> onBoneWeightsChanged;
        event EventHandler<TransformComponent[]> onBonesChanged;
        event EventHandler<TransformComponent> onRootBoneChanged;
    }
}
