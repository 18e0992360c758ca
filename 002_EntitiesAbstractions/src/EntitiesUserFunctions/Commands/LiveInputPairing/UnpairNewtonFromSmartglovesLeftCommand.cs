/*
 * Unpairs an actor's left Smartglove if it has one and otherwise does nothing. The base command's
 * snapshot of every actor's pairings lets Undo restore it.
 */
using Entities.Components;
using Entities.Persistence.IWorld;

namespace EntitiesUserFunctions.Commands.LiveInputPairing {
    /// <summary>Takes an actor's left Smartglove off it.</summary>
    public class UnpairNewtonFromSmartglovesLeftCommand : NewtonPairingCommand {
        public UnpairNewtonFromSmartglovesLeftCommand(IWorldOfEntities world, NewtonComponent newton) : base(world, newton) { }

        protected override void Apply() {
            if (newton.TryGetPairedSmartgloveLeft(out var paired))
                newton.Unpair(paired.device);
        }
    }
}
