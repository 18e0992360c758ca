using System.Collections.Generic;
using Entities.Persistence.IWorld;

namespace Entities.ExposedDetails.RootContainers {
    /// <summary>The exposed details of an object (a component, a take, a live action) in a world.</summary>
    public class ExposedObject {
        public object target { get; }
        public IWorldOfEntities world { get; }
        public List<BaseExposedDetail> exposedDetails { get; }

        public ExposedObject(object target, IWorldOfEntities world) {
            this.target = target;
            this.world = world;
            exposedDetails = ExposedPropertyFactory.GetDetails(target);
        }
    }
}
