/*
 * Unpairs an actor's face capture device if it has one and otherwise does nothing. The base
 * command's snapshot of every actor's pairings lets Undo restore it.
 */
using Entities.Components;
using Entities.Persistence.IWorld;

namespace EntitiesUserFunctions.Commands.LiveInputPairing {
    /// <summary>Takes an actor's face capture device off it.</summary>
    public class UnpairNewtonFromFaceCaptureCommand : NewtonPairingCommand {
        public UnpairNewtonFromFaceCaptureCommand(IWorldOfEntities world, NewtonComponent newton) : base(world, newton) { }

        protected override void Apply() {
            if (newton.TryGetPairedFaceCapture(out var paired))
                newton.Unpair(paired.device);
        }
    }
}
