using System;
using Entities.Animation.ClipPlayer;

namespace Entities.Persistence {
    public static class WorldClipExtensions {
        /// <summary>A take of the world by id; a world that is not a <see cref="World"/> holds none.</summary>
        public static IClipPlayer GetClipPlayerByID(this WorldBase world, Guid guid) => (world as World)?.GetClipPlayerByID(guid);
    }
}
