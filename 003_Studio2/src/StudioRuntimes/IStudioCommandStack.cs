/*
 * Declares an undo/redo history kept as two stacks of ICommand. Do runs a command with a canUndo
 * flag that defaults to true. The GoTo and All methods step through several commands at once.
 */
using System.Collections.Generic;
using EntitiesUserFunctions;

namespace StudioRuntimes
{
    /// <summary>The scene's undo/redo stack of commands.</summary>
    public interface IStudioCommandStack
    {
        Stack<ICommand> UndoStack { get; }
        Stack<ICommand> RedoStack { get; }
        bool CanUndo { get; }
        bool CanRedo { get; }
        void Do(ICommand command, bool canUndo = true);
        void Undo();
        void Redo();
        void GoToUndoCommand(ICommand targetCommand);
        void GoToRedoCommand(ICommand targetCommand);
        void UndoAll();
        void RedoAll();
    }
}
