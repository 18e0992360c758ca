using System;
using System.Collections.Generic;
using System.Linq;

namespace Studio2.Scripts.Utilities
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Reads an untyped array (e.g. Enum.GetValues) as a sequence of T; boxed enum values read as their underlying type.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this Array array)
        {
            return array.Cast<object>().Select(item => item is T value ? value : (T)Convert.ChangeType(item, typeof(T)));
        }
    }
}
