using UnityEngine;

namespace Studio2.Scripts.Models.Sources.Graph {
    /// <summary>
    /// Supplies per-column height and colour for a graph, sampled within a column by relativeColumn
    /// from 0 to 1. Callers compare RefreshID to spot stale key times, so UpdateKeyTimes must
    /// change it or the update goes unseen.
    /// </summary>
    public interface IRelativeBrush {

        /// <summary>
        /// Get the relative graph height for the provided column index
        /// </summary>
        /// <param name="index">column start index</param>
        /// <param name="relativeColumn">the relative position of the column (0 means 'start' and 1 means 'end')</param>
        float GetColumnHeight(uint index, float relativeColumn);

        /// <summary>
        /// Get color32 for column index
        /// </summary>
        /// <param name="index">column start index</param>
        /// <param name="relativeColumn">the relative position of the column (0 means 'start' and 1 means 'end')</param>
        Color32 GetColumnColor(uint index, float relativeColumn);

        /// <summary>
        /// Check if true, fill the graph, if false, draw points and connecting lines
        /// </summary>
        bool UseFilling();

        /// <summary>
        /// Returns the key time ID for this brush - if this ID has changed : user will call 'UpdateKeyTimes'
        /// </summary>
        uint RefreshID();

        /// <summary>
        /// Get the value of the zero height condition (below this height the UI will draw nothing)
        /// </summary>
        float GetZeroHeight();

        /// <summary>
        /// Check if this brush has a defined key time in-between the provided time
        /// (approximately because of floating point numbers)
        /// </summary>
        bool HasKeyInTimeApproximately(float time, float startTime, float endTime);

        /// <summary>
        /// React to a time change event (make sure to update the RefreshID to reflect the update!)
        /// </summary>
        void UpdateKeyTimes();
    }
}
