using System;
using System.Collections.Generic;
using System.Numerics;
using EntityTypes.Enums;

namespace StudioRuntimes.TransformHandles
{
    /// <summary>Live edits set the value directly; the commit goes on the scene's command stack as one change from
    /// the value at the start of the edit, and nothing when the value did not change.</summary>
    public class ChangeHandle<T> : IFloatChangeHandle, ITransformHandle
    {
        private readonly IStudioCommandStack _commandStack;
        private readonly Func<T> _get;
        private readonly Action<T> _set;
        private T _start;
        private bool _editing;

        public TransformAxis AvailableAxes { get; }

        public ChangeHandle(IStudioCommandStack commandStack, Func<T> get, Action<T> set, TransformAxis availableAxes = TransformAxis.ALL)
        {
            _commandStack = commandStack;
            _get = get;
            _set = set;
            AvailableAxes = availableAxes;
        }

        public T Get() => _get();

        public void Update(T value)
        {
            if (!_editing)
            {
                _start = _get();
                _editing = true;
            }
            _set(value);
        }

        public void Commit()
        {
            if (!_editing)
                return;
            _editing = false;
            T end = _get();
            if (!EqualityComparer<T>.Default.Equals(_start, end))
                _commandStack.Do(new ValueChangeCommand<T>(_set, _start, end));
        }

        float IFloatChangeHandle.GetCurrentValue() => (float)(object)_get();
        void IFloatChangeHandle.UpdateContinuous(float value) => Update((T)(object)value);
        Vector3 ITransformHandle.GetCurrentValue() => (Vector3)(object)_get();
        void ITransformHandle.UpdateContinuous(Vector3 value) => Update((T)(object)value);
    }
}
