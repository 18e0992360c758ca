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
            world.RootEntities.Where(e => IsExposed(e, options)).ToList();

        /// <summary>Whether the clip animates an actor or character that the options let through.</summary>
        public static bool HasClipExposedEntities(this Animation.AnimationClip clip, ExposedEntityOptions options = null) =>
            clip.TryGetMainTargetEntity(out var target) && IsExposed(target.root, options);

        /// <summary>The distinct live input devices a clip was made with: those its live layers stream and those paired
        /// to the actor it animates.</summary>
        public static List<BaseLiveInputComponent> GetUniqueLiveInputComponents(this Animation.AnimationClip clip) =>
            clip.GetLayers().Select(l => l.action).OfType<Animation.Actions.LiveActions.BaseLiveAction>()
                .Select(a => a.GetLiveInputComponent<BaseLiveInputComponent>())
                .Concat(clip.TryGetMainTargetEntity(out var target) && target.root.GetComponentInChildren<NewtonComponent>() is { } newton
                    ? newton.GetPairedDevices() : Enumerable.Empty<BaseLiveInputComponent>())
                .Where(c => c != null).Distinct().ToList();

        private static bool IsExposed(Entity e, ExposedEntityOptions options) {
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
        }

        /// <summary>The distinct live input devices paired to the exposed actors.</summary>
        public static List<BaseLiveInputComponent> GetUniqueLiveInputComponents(this IWorldOfEntities world, ExposedEntityOptions options = null) =>
            world.GetCurrentExposedEntities(options)
                .Select(e => e.GetComponentInChildren<NewtonComponent>()).Where(n => n != null)
                .SelectMany(n => n.GetPairedDevices()).Distinct().ToList();
    }
}
