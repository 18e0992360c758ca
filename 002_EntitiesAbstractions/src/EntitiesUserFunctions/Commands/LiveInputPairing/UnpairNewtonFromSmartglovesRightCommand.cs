/*
 * Unpairs an actor's right Smartglove if it has one and otherwise does nothing. The base command's
 * snapshot of every actor's pairings lets Undo restore it.
 */
using Entities.Components;
using Entities.Persistence.IWorld;

namespace EntitiesUserFunctions.Commands.LiveInputPairing {
    /// <summary>Takes an actor's right Smartglove off it.</summary>
    public class UnpairNewtonFromSmartglovesRightCommand : NewtonPairingCommand {
        public UnpairNewtonFromSmartglovesRightCommand(IWorldOfEntities world, NewtonComponent newton) : base(world, newton) { }

        protected override void Apply() {
            if (newton.TryGetPairedSmartgloveRight(out var paired))
                newton.Unpair(paired.device);
        }
    }
}
