/*
 * An undoable command holding both values from construction. Do writes the after value and Undo
 * the before value, so repeating either call yields the same state.
 */
using System;
using EntitiesUserFunctions;

namespace StudioRuntimes.TransformHandles
{
    /// <summary>Sets a value; undo puts the value from before back.</summary>
    public class ValueChangeCommand<T> : ICommand
    {
        private readonly Action<T> _set;
        private readonly T _before;
        private readonly T _after;

        public ValueChangeCommand(Action<T> set, T before, T after)
        {
            _set = set;
            _before = before;
            _after = after;
        }

        public void Do() => _set(_after);
        public void Undo() => _set(_before);
    }
}
