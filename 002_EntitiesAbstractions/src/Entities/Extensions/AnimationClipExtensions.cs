using System.Collections.Generic;
using System.Linq;
using Entities.Animation;

namespace Entities.Extensions {
    public static class AnimationClipExtensions {
        /// <summary>The entities the clips play on (each clip's main target found in its world), once each.</summary>
        public static IEnumerable<Entity> GetClipEntities(this IEnumerable<AnimationClip> clips) =>
            clips.Select(clip => clip.TryGetMainTargetEntity(out Entity entity) ? entity : null).Where(entity => entity != null).Distinct().ToList();
    }
}
