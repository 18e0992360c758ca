using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Persistence.IWorld;

namespace EntitiesUserFunctions.Commands.LiveInputPairing {
    /// <summary>Pairs a Smartglove (to the hand it is made for) to an actor.</summary>
    public class PairNewtonWithSmartglovesCommand : NewtonPairingCommand {
        private readonly SmartglovesComponent _device;

        public PairNewtonWithSmartglovesCommand(IWorldOfEntities world, NewtonComponent newton, SmartglovesComponent device) : base(world, newton) {
            _device = device;
        }

        protected override void Apply() => PairExclusively(_device);
    }
}
