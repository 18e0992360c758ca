/*
 * Rename contract: start and stop editing, submit a requested name, and raise an event that
 * carries the rename arguments.
 */
using System;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface IOutlinerRenameable
    {
        bool canBeRenamed { get; }

        void StartRename();
        void StopRename();
        void RequestRename(string requestedNewName);
        event EventHandler<RenameEntryArgs> onRenameRequested;
    }
}
