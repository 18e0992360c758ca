using System.Text.RegularExpressions;

namespace Entities.ExposedDetails.Methods {
    /// <summary>A method the details panel offers, with its display name.</summary>
    public abstract class BaseExposedMethodContainer {
        public string methodName { get; }
        public string name => Regex.Replace(methodName, "(?<=[a-z0-9])(?=[A-Z])", " ");

        protected BaseExposedMethodContainer(string methodName) {
            this.methodName = methodName;
        }

        /// <summary>The object the method runs on.</summary>
        public abstract object targetObject { get; }

        public abstract void Invoke();
    }
}
