using System;
using System.Collections.Generic;
using EntityTypes.Animation;

namespace Entities.Components {
    /// <summary>Binds humanoid bones to entities of its own hierarchy.</summary>
    public class HumanoidComponent : EntityComponent {
        private Dictionary<HumanBodyBone, Guid> _boneGuids = new();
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
                OnDeserialize();
            return _boneCache.TryGetValue(bone, out var boneEntity) ? boneEntity : null;
        }

        public bool IsEntityBinded(Entity boneEntity) => boneEntity != null && _boneGuids.ContainsValue(boneEntity.guid);

        protected internal override void OnDeserialize() {
            _boneCache = new Dictionary<HumanBodyBone, Entity>();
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
