using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using EntityTypes.BlendShapes;
using EntityTypes.Bones;
using EntityTypes.Color;

namespace Entities.Components {
    /// <summary>The mesh data of an entity; bones are entities of the same root, kept by id.</summary>
    public abstract class MeshBaseComponent : EntityComponent, IMeshComponent {
        private Vector3[] _vertices;
        private Vector3[] _normals;
        private Vector2[] _uv;
        private int[] _triangles;
        private BoneWeight[] _boneWeights;
        private Matrix4x4[] _bindPoses;
        private Guid[] _boneGuids = Array.Empty<Guid>();
        private Guid _rootBoneGuid;
        private Alpha _alpha = new Alpha(1f);

        public int[] materialIndices { get; set; }
        public BoneWeight1[] boneWeights1 { get; set; }
        public Blendshape[] blendshapes { get; set; }

        public event EventHandler onUvChanged;
        public event EventHandler onNormalsChanged;
        public event EventHandler onTrianglesChanged;
        public event EventHandler onVerticesChanged;
        public event EventHandler onBindPosesChanged;
        public event EventHandler onBoneWeightsChanged;
        public event EventHandler onBonesChanged;
        public event EventHandler onRootBoneChanged;

        public Vector3[] vertices { get => _vertices; set { _vertices = value; onVerticesChanged?.Invoke(this, EventArgs.Empty); } }
        public Vector3[] normals { get => _normals; set { _normals = value; onNormalsChanged?.Invoke(this, EventArgs.Empty); } }
        public Vector2[] uv { get => _uv; set { _uv = value; onUvChanged?.Invoke(this, EventArgs.Empty); } }
        public int[] triangles { get => _triangles; set { _triangles = value; onTrianglesChanged?.Invoke(this, EventArgs.Empty); } }
        public BoneWeight[] boneWeights { get => _boneWeights; set { _boneWeights = value; onBoneWeightsChanged?.Invoke(this, EventArgs.Empty); } }
        public Matrix4x4[] bindPoses { get => _bindPoses; set { _bindPoses = value; onBindPosesChanged?.Invoke(this, EventArgs.Empty); } }

        public Alpha alpha {
            get => _alpha;
            set => SetProperty(ref _alpha, value, nameof(alpha));
        }

        /// <summary>For each vertex (control point) index, the positions it takes in the triangle list.</summary>
        public Dictionary<int, List<int>> mapControlPointToVertices {
            get {
                var map = new Dictionary<int, List<int>>();
                for (var i = 0; i < (_triangles?.Length ?? 0); i++) {
                    if (!map.TryGetValue(_triangles[i], out var list))
                        map[_triangles[i]] = list = new List<int>();
                    list.Add(i);
                }
                return map;
            }
        }

        public TransformComponent[] bones => _boneGuids.Select(g => entity?.root.FindInChildren(g)?.transform).ToArray();

        public TransformComponent rootBone => entity?.root.FindInChildren(_rootBoneGuid)?.transform;

        public bool IsSkinnedMesh => _boneGuids.Length > 0;

        public void SetBones(Entity[] boneEntities, Entity rootBoneEntity) {
            _boneGuids = boneEntities.Select(e => e.guid).ToArray();
            onBonesChanged?.Invoke(this, EventArgs.Empty);
            _rootBoneGuid = rootBoneEntity?.guid ?? Guid.Empty;
            onRootBoneChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
