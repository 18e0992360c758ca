using System;

namespace StudioRuntimes
{
    /// <summary>An entry of the scene history: a command done on the scene, and how to go back to it.</summary>
    public class StudioSceneCommand
    {
        public string CommandName { get; }
        public DateTime Timestamp { get; }
        public bool IsRedoable { get; set; }
        /// <summary>The command is done and on the undo stack (it was not undone).</summary>
        public bool IsUndoable => !IsRedoable;
        public Action Action { get; set; }

        public StudioSceneCommand(string commandName, DateTime timestamp, Action action)
        {
            CommandName = commandName;
            Timestamp = timestamp;
            Action = action;
        }
    }
}
