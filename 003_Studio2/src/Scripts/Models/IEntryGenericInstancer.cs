namespace Studio2.Scripts.Models {
    /// <summary>
    /// Adds queries about the entries left after filtering to the instancing contract of
    /// IGenericInstancer.
    /// </summary>
    public interface IEntryGenericInstancer : IGenericInstancer {

        /// <summary>
        /// Check if there is at least one Entry visible (in the list) after the filtering
        /// </summary>
        bool HasVisibleEntries();

        /// <summary>
        /// Entries count = instanced objects count
        /// </summary>
        int GetEntriesCount();

    }
}
