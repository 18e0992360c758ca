using System;
using EntitiesExporters.Export;

namespace Entities.Exporters {
    /// <summary>How an export choice is shown: its name, a tooltip, whether it needs the advanced plan, and the formats
    /// it applies to (none listed: all).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ExportOptionAttribute : Attribute {
        public string Name { get; }
        public string Tooltip { get; set; }
        public bool IsAdvanced { get; set; }
        public ExportFormats[] Formats { get; set; }

        public ExportOptionAttribute(string name) => Name = name;

        public bool AppliesTo(ExportFormats format) => Formats == null || Array.IndexOf(Formats, format) >= 0;
    }
}
