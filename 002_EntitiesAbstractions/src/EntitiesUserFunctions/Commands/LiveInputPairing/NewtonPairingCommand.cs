using System.Collections.Generic;
using System.Linq;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Persistence.IWorld;

namespace EntitiesUserFunctions.Commands.LiveInputPairing {
    /// <summary>A change of which devices drive which actors. A device drives one actor at a time; undo restores
    /// every actor's pairs as they were.</summary>
    public abstract class NewtonPairingCommand : ICommand {
        protected readonly IWorldOfEntities world;
        protected readonly NewtonComponent newton;
        private List<(NewtonComponent newton, List<BaseLiveInputComponent> devices)> _before;

        protected NewtonPairingCommand(IWorldOfEntities world, NewtonComponent newton) {
            this.world = world;
            this.newton = newton;
        }

        public void Do() {
            _before = world.GetComponents<NewtonComponent>().Select(n => (n, n.GetPairedDevices())).ToList();
            Apply();
        }

        public void Undo() {
            foreach (var (actor, devices) in _before) {
                foreach (var device in actor.GetPairedDevices())
                    actor.Unpair(device);
                foreach (var device in devices)
                    actor.Pair(device);
            }
        }

        protected abstract void Apply();

        /// <summary>Pairs a device to this command's actor, taking it off any other actor first.</summary>
        protected void PairExclusively(BaseLiveInputComponent device) {
            foreach (var other in world.GetComponents<NewtonComponent>())
                other.Unpair(device);
            newton.Pair(device);
        }
    }
}
