using System.Collections.Generic;

namespace EntitiesUserFunctions {
    /// <summary>Runs commands and keeps the undo and redo stacks.</summary>
    public class EntitiesCommandManager {
        public Stack<ICommand> undoStack { get; } = new();
        public Stack<ICommand> redoStack { get; } = new();

        /// <summary>Whether the first command done (the bottom of the undo stack) may be undone.</summary>
        public bool AllowUndoInitialCommand { get; }

        public EntitiesCommandManager(bool allowUndoInitialCommand) {
            AllowUndoInitialCommand = allowUndoInitialCommand;
        }

        public bool CanUndo => undoStack.Count > (AllowUndoInitialCommand ? 0 : 1);
        public bool CanRedo => redoStack.Count > 0;

        /// <summary>Does a command; one that can be undone goes on the undo stack and clears the redo stack.</summary>
        public void Do(ICommand command, bool canUndo = true) {
            command.Do();
            if (!canUndo)
                return;
            undoStack.Push(command);
            redoStack.Clear();
        }

        public void Undo() {
            if (!CanUndo)
                return;
            var command = undoStack.Pop();
            command.Undo();
            redoStack.Push(command);
        }

        public void Redo() {
            if (!CanRedo)
                return;
            var command = redoStack.Pop();
            command.Do();
            undoStack.Push(command);
        }
    }
}
