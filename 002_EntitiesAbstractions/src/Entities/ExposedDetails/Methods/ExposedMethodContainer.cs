/*
 * Binds a target object to one reflected method, named after that method, to be run later on that
 * object.
 */
using System.Reflection;

namespace Entities.ExposedDetails.Methods {
    public class ExposedMethodContainer<T> : BaseExposedMethodContainer {
        private readonly MethodInfo _method;

        public T target { get; }

        public ExposedMethodContainer(T target, MethodInfo method) : base(method.Name) {
            this.target = target;
            _method = method;
        }

        public override object targetObject => target;

        /// <summary>
        /// Passes no arguments, so only parameterless methods can run through this call.
        /// </summary>
        public override void Invoke() => _method.Invoke(target, null);
    }
}
