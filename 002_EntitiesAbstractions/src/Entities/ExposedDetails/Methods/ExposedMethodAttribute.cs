using System;

namespace Entities.ExposedDetails.Methods {
    /// <summary>Marks a parameterless component method the details panel offers as a button.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExposedMethodAttribute : Attribute {
    }
}
