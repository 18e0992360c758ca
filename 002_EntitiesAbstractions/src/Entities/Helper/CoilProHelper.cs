using System.Collections.Generic;
using System.Linq;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Persistence.IWorld;

namespace Entities.Helper {
    /// <summary>Coil Pro queries: which actors and gloves track against a coil, and how well.</summary>
    public static class CoilProHelper {
        /// <summary>Upper residual bound of each measured quality, best first; above the last is Disruptive.
        /// (Stable is no measured quality: it is a threshold, between Good and Poor, that calibration asks for.)</summary>
        private static readonly (float maxResidual, CoilResidualQuality quality)[] s_residualQualities = {
            (0.1f, CoilResidualQuality.Excellent), (0.3f, CoilResidualQuality.Good), (1f, CoilResidualQuality.Poor)
        };

        public static bool IsCoilProAttached(NewtonComponent actor, out CoilProComponent coilPro) => actor.IsCoilProAttached(out coilPro);

        public static bool IsCoilProConnected(NewtonComponent actor, out CoilProComponent coilPro) => actor.IsCoilProConnected(out coilPro);

        public static CoilSignalStatus GetCoilSignalStatus(SmartglovesComponent glove) =>
            glove.TryGetAssignedCoilPro(out _) ? glove.CoilSignalStatus : CoilSignalStatus.SignalNone;

        public static CoilResidualQuality GetCoilSignalQuality(SmartglovesComponent glove) {
            foreach (var (maxResidual, quality) in s_residualQualities)
                if (glove.CoilResidual <= maxResidual)
                    return quality;
            return CoilResidualQuality.Disruptive;
        }

        /// <summary>The actors whose gloves are assigned to a coil.</summary>
        public static List<NewtonComponent> GetCoilProAttachedActors(CoilProComponent coilPro, bool onlyLive) =>
            coilPro.entity.world.GetComponents<NewtonComponent>()
                .Where(n => n.TryGetPairedCoilPro(out var paired, onlyLive) && paired.device == coilPro).ToList();

        /// <summary>The gloves assigned to a Coil Pro: of one actor, or (actor null) of the whole world.</summary>
        /// <param name="onlyLive">Only gloves sending data.</param>
        /// <param name="onlyCoilAvailable">Only gloves whose coil is live.</param>
        /// <param name="onlyTooClose">Only gloves inside their coil's minimum range.</param>
        /// <param name="includeUnpaired">With no actor given, also gloves paired to no actor.</param>
        public static List<SmartglovesComponent> GetCoilConnectedSmartgloves(IWorldOfEntities world, NewtonComponent actor,
            bool onlyLive, bool onlyCoilAvailable, bool onlyTooClose, bool includeUnpaired) {
            IEnumerable<SmartglovesComponent> gloves;
            if (actor != null)
                gloves = new[] { actor.GetPairedSmartgloveLeft()?.device, actor.GetPairedSmartgloveRight()?.device }.Where(g => g != null);
            else {
                var paired = world.GetComponents<NewtonComponent>()
                    .SelectMany(n => new[] { n.GetPairedSmartgloveLeft()?.device, n.GetPairedSmartgloveRight()?.device }).Where(g => g != null).ToList();
                gloves = includeUnpaired ? world.GetComponents<SmartglovesComponent>() : paired;
            }
            return gloves.Where(g => g.TryGetAssignedCoilPro(out _)
                                     && (!onlyLive || g.IsLive)
                                     && (!onlyCoilAvailable || g.IsCoilProAvailable())
                                     && (!onlyTooClose || g.IsCoilProTooClose(out _))).ToList();
        }
    }
}
