using System;
using System.Collections.Generic;
using System.Reflection;

namespace Entities.Abstractions.Helper {
    public static class ReflectionHelper {
        /// <summary>The methods of a type and of every base type, private ones of the bases included (Type.GetMethods
        /// leaves those out); a method a subclass overrides or hides is given once, the most derived.</summary>
        public static IEnumerable<MethodInfo> GetAllMethods(Type type, BindingFlags flags) {
            var seen = new HashSet<string>();
            for (var t = type; t != null; t = t.BaseType) {
                foreach (var method in t.GetMethods(flags | BindingFlags.DeclaredOnly)) {
                    var signature = method.Name + "(" + string.Join(",", Array.ConvertAll(method.GetParameters(), p => p.ParameterType.FullName)) + ")";
                    if (seen.Add(signature)) yield return method;
                }
            }
        }
    }
}
