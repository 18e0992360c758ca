/*
 * Tracks one project or scene on the dashboard through the sync states, raising onStatusUpdated on
 * each change.
 */
using System;
using GarmeDor.models;

namespace StudioRuntimes.Syncing
{
    /// <summary>A dashboard element (a project, or a scene of it) being synced, with its state.</summary>
    public class SyncingDashboardItem
    {
        public event EventHandler<SyncItemStatus> onStatusUpdated;

        public RmpProject Project { get; }
        public RmpScene Scene { get; }
        public SyncItemStatus status { get; private set; } = SyncItemStatus.WAITING;
        public Exception Error { get; private set; }

        public SyncingDashboardItem(RmpProject project, RmpScene scene)
        {
            Project = project;
            Scene = scene;
        }

        /// <summary>
        /// Returns the scene when it is set, else the project; the cast gives both operands the
        /// same base type.
        /// </summary>
        public RmpAssetBase GetRmpAssetBase() => (RmpAssetBase)Scene ?? Project;

        public void SetStatus(SyncItemStatus newStatus, Exception error = null)
        {
            status = newStatus;
            // Every call replaces the error, so a status set without one clears the error of an
            // earlier failure.
            Error = error;
            onStatusUpdated?.Invoke(this, newStatus);
        }
    }
}
