/*
 * Pairs a face capture device to an actor. The base pairing command unpairs it from every actor
 * first and snapshots all actors' pairings for Undo.
 */
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Persistence.IWorld;

namespace EntitiesUserFunctions.Commands.LiveInputPairing {
    /// <summary>Pairs a face capture device to an actor.</summary>
    public class PairNewtonWithFaceCaptureCommand : NewtonPairingCommand {
        private readonly FaceCaptureComponent _device;

        public PairNewtonWithFaceCaptureCommand(IWorldOfEntities world, NewtonComponent newton, FaceCaptureComponent device) : base(world, newton) {
            _device = device;
        }

        protected override void Apply() => PairExclusively(_device);
    }
}
