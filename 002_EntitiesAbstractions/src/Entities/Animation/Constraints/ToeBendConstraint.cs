using System;
using System.Numerics;
using Entities.Persistence.IWorld;

namespace Entities.Animation.Constraints {
    /// <summary>Toes bend on the floor instead of going through it: a toe joint below the floor is brought up onto it.</summary>
    public class ToeBendConstraint : BaseConstraint {
        public Guid leftToesGuid { get; }
        public Guid rightToesGuid { get; }

        public ToeBendConstraint(Guid leftToesGuid, Guid rightToesGuid) {
            this.leftToesGuid = leftToesGuid;
            this.rightToesGuid = rightToesGuid;
        }

        public void Apply(IWorldOfEntities world) {
            foreach (var guid in new[] { leftToesGuid, rightToesGuid }) {
                var toes = world.FindEntity(guid)?.transform;
                if (toes != null && toes.position.Y < 0f) toes.position = new Vector3(toes.position.X, 0f, toes.position.Z);
            }
        }
    }
}
