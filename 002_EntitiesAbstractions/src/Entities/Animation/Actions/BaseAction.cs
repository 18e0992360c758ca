using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Animation.Constraints;

namespace Entities.Animation.Actions {
    /// <summary>What a layer plays: recorded curves or live input, with the constraints applied to it.</summary>
    public abstract class BaseAction {
        public Guid guid { get; } = Guid.NewGuid();
        public string name { get; set; }
        public List<BaseConstraint> constraints { get; } = new List<BaseConstraint>();

        public BaseConstraint GetFirstConstraintByType(Type type) => constraints.FirstOrDefault(type.IsInstanceOfType);

        public BaseConstraint FindConstraint(Predicate<BaseConstraint> match) => constraints.Find(match);

        public T GetFirstConstraintByType<T>() where T : BaseConstraint => constraints.OfType<T>().FirstOrDefault();
    }
}
