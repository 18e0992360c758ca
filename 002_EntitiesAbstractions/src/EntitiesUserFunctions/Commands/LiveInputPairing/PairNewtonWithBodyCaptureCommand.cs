/*
 * Pairs a given body capture device to an actor through the base pairing command. That command
 * first unpairs the device from every actor and snapshots all pairings so Undo can restore them.
 */
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Persistence.IWorld;

namespace EntitiesUserFunctions.Commands.LiveInputPairing {
    /// <summary>Pairs a body capture device (a Smartsuit Pro) to an actor.</summary>
    public class PairNewtonWithBodyCaptureCommand : NewtonPairingCommand {
        private readonly BaseLiveInputComponent _device;

        public PairNewtonWithBodyCaptureCommand(IWorldOfEntities world, NewtonComponent newton, BaseLiveInputComponent device) : base(world, newton) {
            _device = device;
        }

        protected override void Apply() => PairExclusively(_device);
    }
}
