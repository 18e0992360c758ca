/*
 * Sets a value edited in the details panel as an undoable step. Do reads the old value just before
 * writing, so Undo restores whatever was there when the command last ran.
 */
using Entities.ExposedDetails;

namespace EntitiesUserFunctions.Commands.ExposedDetailCommands {
    /// <summary>Sets a value the details panel edits.</summary>
    public class SetExposedPropertyCommand : ICommand {
        private readonly ExposedLeaf _leaf;
        private readonly object _value;
        private object _previous;

        public SetExposedPropertyCommand(ExposedLeaf leaf, object value) {
            _leaf = leaf;
            _value = value;
        }

        public void Do() {
            _previous = _leaf.GetValue();
            _leaf.SetValue(_value);
        }

        public void Undo() => _leaf.SetValue(_previous);
    }
}
