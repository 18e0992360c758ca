/*
 * Views an exposed object whose target is an entity component and hands that target back typed as
 * a component.
 */
using Entities.Components;
using Entities.Persistence.IWorld;

namespace Entities.ExposedDetails.RootContainers {
    public class ExposedComponent : ExposedObject {
        public EntityComponent component => (EntityComponent)target;

        public ExposedComponent(EntityComponent component, IWorldOfEntities world) : base(component, world) { }
    }
}
