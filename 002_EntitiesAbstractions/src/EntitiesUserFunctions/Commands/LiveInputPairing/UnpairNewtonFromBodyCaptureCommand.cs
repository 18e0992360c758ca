/*
 * Unpairs an actor's body capture device if it has one and otherwise does nothing. The base
 * command's snapshot of every actor's pairings lets Undo restore it.
 */
using Entities.Components;
using Entities.Persistence.IWorld;

namespace EntitiesUserFunctions.Commands.LiveInputPairing {
    /// <summary>Takes an actor's body capture device off it.</summary>
    public class UnpairNewtonFromBodyCaptureCommand : NewtonPairingCommand {
        public UnpairNewtonFromBodyCaptureCommand(IWorldOfEntities world, NewtonComponent newton) : base(world, newton) { }

        protected override void Apply() {
            if (newton.TryGetPairedBodyCapture(out var paired))
                newton.Unpair(paired.device);
        }
    }
}
