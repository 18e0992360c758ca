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
        BoneWeight1[] boneWeights1 { get; set; }
        Matrix4x4[] bindPoses { get; set; }
        Blendshape[] blendshapes { get; set; }
        Dictionary<int, List<int>> mapControlPointToVertices { get; }
        TransformComponent[] bones { get; }
        TransformComponent rootBone { get; }
        bool IsSkinnedMesh { get; }
        Alpha alpha { get; set; }

        event EventHandler onUvChanged;
        event EventHandler onNormalsChanged;
        event EventHandler onTrianglesChanged;
        event EventHandler onVerticesChanged;
        event EventHandler onBindPosesChanged;
        event EventHandler onBoneWeightsChanged;
        event EventHandler onBonesChanged;
        event EventHandler onRootBoneChanged;
    }
}
