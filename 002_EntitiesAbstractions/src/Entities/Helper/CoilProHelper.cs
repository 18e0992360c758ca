using System.Collections.Generic;
using System.Linq;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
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

        /// <summary>A clip was made with a Coil Pro: it plays one live, or its actor's gloves are assigned to one.</summary>
        public static bool IsCoilProAttached(this AnimationClip clip, out CoilProComponent coilPro) => TryGetClipCoilPro(clip, false, out coilPro);

        /// <summary>A clip's Coil Pro (see the clip form of IsCoilProAttached) that is sending data.</summary>
        public static bool IsCoilProConnected(this AnimationClip clip, out CoilProComponent coilPro) => TryGetClipCoilPro(clip, true, out coilPro);

        /// <summary>The first clip of a take with a Coil Pro attached.</summary>
        public static bool IsCoilProAttached(this IClipPlayer clipPlayer, out CoilProComponent coilPro) {
            coilPro = null;
            foreach (var clip in clipPlayer.GetClips())
                if (IsCoilProAttached(clip, out coilPro)) return true;
            return false;
        }

        /// <summary>The actor's clip in a take has a Coil Pro attached.</summary>
        public static bool IsCoilProAttached(this IClipPlayer clipPlayer, out CoilProComponent coilPro, NewtonComponent actor) {
            coilPro = null;
            foreach (var clip in clipPlayer.GetClips())
                if (clip.TryGetMainTargetEntity(out var target) && target.root == actor?.entity?.root && IsCoilProAttached(clip, out coilPro)) return true;
            return false;
        }

        public static bool IsCoilProConnected(this IClipPlayer clipPlayer, out CoilProComponent coilPro) {
            coilPro = null;
            foreach (var clip in clipPlayer.GetClips())
                if (IsCoilProConnected(clip, out coilPro)) return true;
            return false;
        }

        /// <summary>The Coil Pro of a live action: its own device, or the coil a glove is assigned to.</summary>
        public static bool TryGetCoilProComponent(BaseLiveAction liveAction, out CoilProComponent coilPro) {
            coilPro = liveAction.GetLiveInputComponent<CoilProComponent>();
            if (coilPro == null && liveAction.GetLiveInputComponent<SmartglovesComponent>() is { } glove) glove.TryGetAssignedCoilPro(out coilPro);
            return coilPro != null;
        }

        private static bool TryGetClipCoilPro(AnimationClip clip, bool onlyLive, out CoilProComponent coilPro) {
            coilPro = clip.GetLayers().Select(l => l.action).OfType<CoilProLiveAction>().Select(a => a.GetLiveInputComponent<CoilProComponent>())
                .FirstOrDefault(c => !onlyLive || c.IsLive);
            if (coilPro != null) return true;
            if (!clip.TryGetMainTargetEntity(out var target) || !(target.GetComponentInChildren<NewtonComponent>() is { } actor)) return false;
            return onlyLive ? actor.IsCoilProConnected(out coilPro) : actor.IsCoilProAttached(out coilPro);
        }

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
