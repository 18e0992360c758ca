/*
 * Lists the values of enum T that apply to one export format. Each value is shown through its
 * ExportOptionAttribute, or through a bare attribute named after the member. A value with no
 * attribute has null Formats, so AppliesTo keeps it for every format. GetExportPreset maps a shown
 * name back to a value and throws ArgumentException when the name matches no shown name, no member
 * name, and nothing Enum.TryParse accepts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EntitiesExporters.Export;

namespace Entities.Exporters.FBX.Enumerables {
    /// <summary>The values of an export choice that apply to a format, as they are shown.</summary>
    public abstract class ExportPresetEnumerable<T> : IEnumerable<ExportOptionAttribute> where T : struct, Enum {
        private readonly ExportFormats _format;

        protected ExportPresetEnumerable(ExportFormats format) => _format = format;

        public static ExportOptionAttribute GetExportPresetInfo(T value) => value.GetExportOptionInfo() ?? new ExportOptionAttribute(value.ToString());

        public static T GetExportPreset(string name) =>
            ExportOptionAttributeHelper.TryGetExportOptionEnumFromName(name, out T value) ? value
                : throw new ArgumentException($"'{name}' is not a {typeof(T).Name}.", nameof(name));

        public IEnumerator<ExportOptionAttribute> GetEnumerator() =>
            Enum.GetValues(typeof(T)).Cast<T>().Select(GetExportPresetInfo).Where(i => i.AppliesTo(_format)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
