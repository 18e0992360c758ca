using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Entities.Extensions {
    public static class EnumExtensions {
        /// <summary>The value's [Description], or its name when it has none.</summary>
        public static string GetDescription(this Enum value) {
            var name = value.ToString();
            var field = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description
                ?? value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.GetValue(null).Equals(value)) // the spelling that carries it, of the value's several
                    .Select(f => f.GetCustomAttribute<DescriptionAttribute>()?.Description).FirstOrDefault(d => d != null) ?? name;
        }

        /// <summary>The value whose description (or name) is the given text.</summary>
        public static bool TryGetEnumFromDescription<T>(this string description, out T value) where T : struct, Enum {
            foreach (var candidate in Enum.GetValues(typeof(T)).Cast<T>()) {
                if (candidate.GetDescription() == description || candidate.ToString() == description) {
                    value = candidate;
                    return true;
                }
            }
            value = default;
            return false;
        }

        /// <summary>The value's name in lower snake case, e.g. TimedOut → "timed_out".</summary>
        public static string ToFriendlyString(this Enum value) =>
            Regex.Replace(value.ToString(), "(?<=[a-z0-9])(?=[A-Z])", "_").ToLowerInvariant();
    }
}
