/*
 * Holds a mesh's geometry and skinning arrays and announces each replacement through its own
 * event, so listeners can mirror every array change. Bones are stored only as entity guids and are
 * looked up under the entity's root each time bones or rootBone is read, so they follow the
 * current hierarchy and give null entries for guids no longer found. Alpha goes through
 * SetProperty instead of an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using EntityTypes.BlendShapes;
using EntityTypes.Bones;
using EntityTypes.Color;

namespace Entities.Components {
    /// <summary>The mesh data of an entity, drawn as a view object; bones are entities of the same root, kept by id.</summary>
    public abstract class MeshBaseComponent : ViewObjectBaseComponent, IMeshComponent {
        /// <summary>
        /// The array setters below fire on every assignment, even of the same reference; editing an
        /// array in place raises nothing.
        /// </summary>
        private Vector3[] _vertices;
        private Vector3[] _normals;
        private Vector2[] _uv;
        private int[] _triangles;
        private BoneWeight[] _boneWeights;
        private Matrix4x4[] _bindPoses;
        /// <summary>
        /// Starts empty so the mesh counts as unskinned until SetBones stores bone ids.
        /// </summary>
        private Guid[] _boneGuids = Array.Empty<Guid>();
        private Guid _rootBoneGuid;
        private Alpha _alpha = new Alpha(1f);

        public int[] materialIndices { get; set; }
        public BoneWeight1[] boneWeights1 { get; set; }
        public Blendshape[] blendshapes { get; set; }

        public event EventHandler<Vector2[]> onUvChanged;
        public event EventHandler<Vector3[]> onNormalsChanged;
        public event EventHandler<int[]> onTrianglesChanged;
        public event EventHandler<Vector3[]> onVerticesChanged;
        public event EventHandler<Matrix4x4[]> onBindPosesChanged;
        public event EventHandler<BoneWeight[]> onBoneWeightsChanged;
        public event EventHandler<TransformComponent[]> onBonesChanged;
        public event EventHandler<TransformComponent> onRootBoneChanged;

        public Vector3[] vertices { get => _vertices; set { _vertices = value; onVerticesChanged?.Invoke(this, value); } }
        public Vector3[] normals { get => _normals; set { _normals = value; onNormalsChanged?.Invoke(this, value); } }
        public Vector2[] uv { get => _uv; set { _uv = value; onUvChanged?.Invoke(this, value); } }
        public int[] triangles { get => _triangles; set { _triangles = value; onTrianglesChanged?.Invoke(this, value); } }
        public BoneWeight[] boneWeights { get => _boneWeights; set { _boneWeights = value; onBoneWeightsChanged?.Invoke(this, value); } }
        public Matrix4x4[] bindPoses { get => _bindPoses; set { _bindPoses = value; onBindPosesChanged?.Invoke(this, value); } }

        public Alpha alpha {
            get => _alpha;
            set => SetProperty(ref _alpha, value, nameof(alpha));
        }

        /// <summary>For each vertex (control point) index, the positions it takes in the triangle list.</summary>
        public Dictionary<int, List<int>> mapControlPointToVertices {
            // Rebuilt on each read. Example: triangles {0,1,2, 2,1,3} give 0→[0], 1→[1,4],
            // 2→[2,3], 3→[5]; a null triangle array gives an empty map.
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

        /// <summary>
        /// onBonesChanged fires before the root bone guid is replaced, so its handlers still see
        /// the previous rootBone.
        /// </summary>
        public void SetBones(Entity[] boneEntities, Entity rootBoneEntity) {
            _boneGuids = boneEntities.Select(e => e.guid).ToArray();
            onBonesChanged?.Invoke(this, bones);
            _rootBoneGuid = rootBoneEntity?.guid ?? Guid.Empty;
            onRootBoneChanged?.Invoke(this, rootBone);
        }
    }
}
