using System;
using System.Collections.Generic;
using System.Linq;

namespace EntitiesUserFunctions {
    public static class CommandStackExtensions {
        /// <summary>Steps (undo or redo) until the target is on top of the stack, and once more to include it.
        /// Nothing happens when the target is not on the stack.</summary>
        public static void PopStackUntilTarget(this Stack<ICommand> stack, ICommand target, Action step, bool includeTarget) {
            if (!stack.Contains(target))
                return;
            while (stack.Count > 0 && stack.Peek() != target) {
                var before = stack.Count;
                step();
                if (stack.Count == before)
                    return;
            }
            if (includeTarget && stack.FirstOrDefault() == target)
                step();
        }
    }
}
