using System;
using System.Linq;
using Entities.Components;
using Entities.Animation.AnimatablePaths;

namespace Entities.Animation.Constraints {
    /// <summary>A constraint's reference to the component that feeds it (e.g. the face capture device), kept by id and found
    /// in the world of the animatables the constraint's action plays on.</summary>
    public class AnimatableComponentReference<T> where T : EntityComponent {
        public Guid componentGuid;

        public AnimatableComponentReference(T component) {
            componentGuid = component?.guid ?? Guid.Empty;
        }

        public T GetReferencedComponent(AnimatableTarget[] animatables) =>
            animatables.Select(a => a.target.component?.entity?.world).Where(w => w != null).Distinct()
                .SelectMany(w => w.GetComponents<T>()).FirstOrDefault(c => c.guid == componentGuid);
    }
}
