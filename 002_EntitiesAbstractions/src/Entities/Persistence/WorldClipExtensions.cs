using System.Linq;
using Entities.Animation;
using Entities.Animation.ClipPlayer;

namespace Entities.Persistence {
    /// <summary>A lone clip as a take of the world: played through the clip player that holds it, a group of one made for it if none does.</summary>
    public static class WorldClipExtensions {
        public static void AddClipPlayer(this World world, AnimationClip clip) => world.AddClipPlayer(GetOrCreateClipPlayer(world, clip));

        public static void SetActiveClip(this World world, AnimationClip clip) =>
            world.SetActiveClip(clip == null ? null : GetOrCreateClipPlayer(world, clip));

        private static IClipPlayer GetOrCreateClipPlayer(World world, AnimationClip clip) =>
            world.clipPlayers.FirstOrDefault(p => p.GetClips().Contains(clip)) ?? new ClipGroup(clip.name, new[] { clip });
    }
}
