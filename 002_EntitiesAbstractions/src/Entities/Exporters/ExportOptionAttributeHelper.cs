using System;
using System.Linq;
using System.Reflection;

namespace Entities.Exporters {
    public static class ExportOptionAttributeHelper {
        /// <summary>The <see cref="ExportOptionAttribute"/> of an enum value, or null when it has none.</summary>
        public static ExportOptionAttribute GetExportOptionInfo(this Enum value) =>
            value.GetType().GetField(value.ToString())?.GetCustomAttribute<ExportOptionAttribute>();

        /// <summary>The enum value whose shown name (or, failing that, member name) is name.</summary>
        public static bool TryGetExportOptionEnumFromName<T>(string name, out T value) where T : struct, Enum {
            foreach (var candidate in Enum.GetValues(typeof(T)).Cast<T>()) {
                if ((candidate.GetExportOptionInfo()?.Name ?? candidate.ToString()) != name) continue;
                value = candidate;
                return true;
            }
            return Enum.TryParse(name, out value);
        }
    }
}
