using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.Serialization;
using EntityTypes.Animation;

namespace Entities.Components {
    /// <summary>Binds humanoid bones to entities of its own hierarchy.</summary>
    public class HumanoidComponent : EntityComponent, IDeserializationCallback {
        private Dictionary<HumanBodyBone, Guid> _boneGuids = new();
        private Dictionary<HumanBodyBone, (Vector3 position, Quaternion rotation)> _referencePose = new();
        [NonSerialized] private Dictionary<HumanBodyBone, Entity> _boneCache;

        /// <summary>The hips bone's transform.</summary>
        public TransformComponent hip => GetBoneEntity(HumanBodyBone.Hips)?.transform;

        /// <summary>How completely a humanoid's bones are bound.</summary>
        public enum Status {
            Unmapped,
            PartiallyMapped,
            Mapped
        }

        public IReadOnlyDictionary<HumanBodyBone, Guid> boneGuids => _boneGuids;

        public void SetBoneEntity(HumanBodyBone bone, Entity boneEntity) {
            if (boneEntity == null)
                _boneGuids.Remove(bone);
            else
                _boneGuids[bone] = boneEntity.guid;
            _boneCache = null;
        }

        /// <summary>The entity bound to a bone, or null when the bone is not bound.</summary>
        public Entity GetBoneEntity(HumanBodyBone bone) {
            if (_boneCache == null)
                OnDeserialization(this);
            return _boneCache != null && _boneCache.TryGetValue(bone, out var boneEntity) ? boneEntity : null;
        }

        /// <summary>The local pose of each bound bone when <see cref="SetAsReferencePose"/> was last called.</summary>
        public IReadOnlyDictionary<HumanBodyBone, (Vector3 position, Quaternion rotation)> referencePose => _referencePose;

        /// <summary>Binds the bones of the hierarchy named as the motion library names them: the bone's name, with any
        /// rig prefix ("mixamorig:", "Armature_") before it, e.g. "mixamorig:LeftHand" or "Hips".</summary>
        public void AutoMapFromMotionLibraryConvention() {
            var byName = entity.GetHierarchy().GroupBy(e => StripPrefix(e.name).ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());
            foreach (HumanBodyBone bone in Enum.GetValues(typeof(HumanBodyBone)))
                if (byName.TryGetValue(bone.ToString().ToLowerInvariant(), out var boneEntity))
                    SetBoneEntity(bone, boneEntity);
        }

        private static string StripPrefix(string name) {
            var cut = Math.Max(name.LastIndexOf(':'), name.LastIndexOf('_'));
            return cut >= 0 ? name.Substring(cut + 1) : name;
        }

        /// <summary>Keeps the current local pose of the bound bones as the reference (rest) pose.</summary>
        public void SetAsReferencePose() {
            _referencePose = _boneGuids.Keys.Select(b => (bone: b, entity: GetBoneEntity(b))).Where(p => p.entity != null)
                .ToDictionary(p => p.bone, p => (p.entity.transform.localPosition, p.entity.transform.localRotation));
        }

        /// <summary>Puts back bone bindings and a reference pose kept from before (an undo).</summary>
        public void Restore(IReadOnlyDictionary<HumanBodyBone, Guid> boneGuids, IReadOnlyDictionary<HumanBodyBone, (Vector3 position, Quaternion rotation)> referencePose) {
            _boneGuids = new Dictionary<HumanBodyBone, Guid>(boneGuids);
            _referencePose = new Dictionary<HumanBodyBone, (Vector3 position, Quaternion rotation)>(referencePose);
            _boneCache = null;
        }

        public bool IsEntityBinded(Entity boneEntity) => boneEntity != null && _boneGuids.ContainsValue(boneEntity.guid);

        /// <summary>Rebuilds the bone lookup from the bound ids.</summary>
        public void OnDeserialization(object sender) {
            _boneCache = entity == null ? null : new Dictionary<HumanBodyBone, Entity>();
            if (entity == null)
                return;
            foreach (var pair in _boneGuids) {
                var boneEntity = entity.FindInChildren(pair.Value);
                if (boneEntity != null)
                    _boneCache[pair.Key] = boneEntity;
            }
        }
    }
}
