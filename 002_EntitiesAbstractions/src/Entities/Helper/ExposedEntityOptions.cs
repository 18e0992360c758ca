namespace Entities.Helper {
    /// <summary>Which root entities a stream or export exposes.</summary>
    public class ExposedEntityOptions {
        /// <summary>Only actors paired to a live input device.</summary>
        public bool IncludeLiveInputOnly { get; set; }

        /// <summary>Only entities that are not hidden.</summary>
        public bool IncludeVisibleOnly { get; set; }
    }
}
