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
                if (type != EntityType.Actor && type != EntityType.NewtonCoilPro && type != EntityType.Character)
                    return false;
                if (options?.IncludeVisibleOnly == true && e.GetComponentInChildren<AnimatableComponent>()?.IsVisible == false)
                    return false;
                if (options?.IncludeLiveInputOnly == true) {
                    var newton = e.GetComponentInChildren<NewtonComponent>();
                    if (newton == null || GetPairedLiveInputs(newton).Count == 0)
                        return false;
                }
                return true;
            }).ToList();

        /// <summary>The distinct live input devices paired to the exposed actors.</summary>
        public static List<BaseLiveInputComponent> GetUniqueLiveInputComponents(this IWorldOfEntities world, ExposedEntityOptions options = null) =>
            world.GetCurrentExposedEntities(options)
                .Select(e => e.GetComponentInChildren<NewtonComponent>()).Where(n => n != null)
                .SelectMany(GetPairedLiveInputs).Distinct().ToList();

        private static List<BaseLiveInputComponent> GetPairedLiveInputs(NewtonComponent newton) {
            var devices = new List<BaseLiveInputComponent>();
            if (newton.TryGetPairedBodyCapture(out var body)) devices.Add(body.device);
            if (newton.TryGetPairedSmartgloveLeft(out var left)) devices.Add(left.device);
            if (newton.TryGetPairedSmartgloveRight(out var right)) devices.Add(right.device);
            if (newton.TryGetPairedFaceCapture(out var face)) devices.Add(face.device);
            return devices;
        }
    }
}
