using System.Collections.Generic;
using System.Linq;
using Entities.Animation;
using System;
using Entities.Animation.ClipPlayer;

namespace Entities.Persistence {
    public static class WorldClipExtensions {
        /// <summary>A take of the world by id; a world that is not a <see cref="World"/> holds none.</summary>
        public static IClipPlayer GetClipPlayerByID(this WorldBase world, Guid guid) => (world as World)?.GetClipPlayerByID(guid);

        /// <summary>The root entities the clips animate, each once, leaving out those not in their clip's world.</summary>
        public static List<Entity> GetClipEntities(this IEnumerable<AnimationClip> clips) =>
            clips.Select(c => c.TryGetMainTargetEntity(out var e) ? e : null).Where(e => e != null).Distinct().ToList();
    }
}
