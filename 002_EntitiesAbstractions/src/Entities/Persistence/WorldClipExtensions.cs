using System.Collections.Generic;
using System.Linq;
using Entities.Animation;
using System;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Actions.LiveActions;

namespace Entities.Persistence {
    public static class WorldClipExtensions {
        /// <summary>A take of the world by id; a world that is not a <see cref="World"/> holds none.</summary>
        public static IClipPlayer GetClipPlayerByID(this WorldBase world, Guid guid) => (world as World)?.GetClipPlayerByID(guid);

        /// <summary>The root entities the clips animate, each once, leaving out those not in their clip's world.</summary>
        public static List<Entity> GetClipEntities(this IEnumerable<AnimationClip> clips) =>
            clips.Select(c => c.TryGetMainTargetEntity(out var e) ? e : null).Where(e => e != null).Distinct().ToList();

        /// <summary>A lone clip as a take of the world: added through the clip player that holds it, a group of one made for it if none does.</summary>
        public static void AddClipPlayer(this World world, AnimationClip clip) => world.AddClipPlayer(GetOrCreateClipPlayer(world, clip));

        public static void SetActiveClip(this World world, AnimationClip clip) =>
            world.SetActiveClip(clip == null ? null : GetOrCreateClipPlayer(world, clip));

        /// <summary>A scene element put into the world: a take, a lone clip (as a take) or a live action.</summary>
        public static void Add(this World world, ISceneElement element) {
            switch (element) {
                case IClipPlayer player: world.AddClipPlayer(player); break;
                case AnimationClip clip: world.AddClipPlayer(clip); break;
                case BaseLiveAction action: world.animation.sceneLiveActions.Add(action); break;
                default: throw new NotSupportedException($"{element.GetType().Name} is not a take, clip or live action");
            }
        }

        /// <summary>Takes a take, a lone clip's take or a live action out of the world; false if it was not there.</summary>
        public static bool Remove(this World world, ISceneElement element) => element switch {
            IClipPlayer player => world.animation.Remove(player),
            AnimationClip clip => world.clipPlayers.FirstOrDefault(p => p.GetClips().Contains(clip)) is { } player && world.animation.Remove(player),
            BaseLiveAction action => world.animation.sceneLiveActions.Remove(action),
            _ => false,
        };

        private static IClipPlayer GetOrCreateClipPlayer(World world, AnimationClip clip) =>
            world.clipPlayers.FirstOrDefault(p => p.GetClips().Contains(clip)) ?? new ClipGroup(clip.name, new[] { clip });
    }
}
