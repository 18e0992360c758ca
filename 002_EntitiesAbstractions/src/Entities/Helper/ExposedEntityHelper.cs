using System.Collections.Generic;
using System.Linq;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Persistence.IWorld;
using EntityTypes.Enums;

namespace Entities.Helper {
    public static class ExposedEntityHelper {
        /// <summary>The actors and characters of a world that the options let through (no options: all of them).</summary>
        public static List<Entity> GetCurrentExposedEntities(this IWorldOfEntities world, ExposedEntityOptions options = null) =>
            world.RootEntities.Where(e => {
                var type = e.GetEntityType();
                if (type != EntityType.Actor && type != EntityType.Character)
                    return false;
                if (options?.IncludeVisibleOnly == true && e.GetComponentInChildren<AnimatableComponent>()?.IsVisible == false)
                    return false;
                if (options?.IncludeLiveInputOnly == true) {
                    var newton = e.GetComponentInChildren<NewtonComponent>();
                    if (newton == null || newton.GetPairedDevices().Count == 0)
                        return false;
                }
                return true;
            }).ToList();

        /// <summary>The distinct live input devices paired to the exposed actors.</summary>
        public static List<BaseLiveInputComponent> GetUniqueLiveInputComponents(this IWorldOfEntities world, ExposedEntityOptions options = null) =>
            world.GetCurrentExposedEntities(options)
                .Select(e => e.GetComponentInChildren<NewtonComponent>()).Where(n => n != null)
                .SelectMany(n => n.GetPairedDevices()).Distinct().ToList();
    }
}
