/*
 * Keeps a reference to a character's humanoid. SetTarget stores it and reports the change, and
 * after deserialization the reference is resolved against the entity's world.
 */
using System.Runtime.Serialization;
using Entities.Components.Reference;

namespace Entities.Components.Animation {
    /// <summary>On an actor: the character whose skin it drives (the character's humanoid).</summary>
    public class RetargetedSkinSourceComponent : EntityComponent, IDeserializationCallback {
        private ComponentReference<HumanoidComponent> _target = new();

        public ComponentReference<HumanoidComponent> target => _target;

        public void SetTarget(HumanoidComponent characterHumanoid) {
            _target.Set(characterHumanoid);
            RaisePropertyChanged(nameof(target));
        }

        /// <summary>
        /// With no entity, Resolve is given a null world.
        /// </summary>
        public void OnDeserialization(object sender) => _target.Resolve(entity?.world);
    }
}
