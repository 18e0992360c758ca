using System;
using Entities.Helper;

namespace EntitiesExporters.Export {
    /// <summary>One export job: which takes, over which range, to which file, with which options.</summary>
    public class ExportTask {
        public string ExportDirectory { get; set; }
        public string FileName { get; set; }
        public Guid[] ClipGuidsToExport { get; set; } = Array.Empty<Guid>();
        public TimeRangeLong Range { get; set; }
        public ExportOptions Options { get; set; } = new ExportOptions();
        /// <summary>Set by the export: the log listing what it wrote.</summary>
        public string GeneratedLogFilePath { get; set; }
    }
}
