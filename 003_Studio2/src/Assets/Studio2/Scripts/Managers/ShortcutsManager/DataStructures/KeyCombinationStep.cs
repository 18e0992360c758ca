using System;
using System.Collections.Generic;

namespace Studio2.Scripts.Managers.ShortcutsManager.DataStructures
{
    [Serializable]
    // This class finds all the associated actions to a combination of keys. This means that in general, one step on the tree represents one key.
    public class KeyCombinationStep
    {
        public KeysAndMouseActions currentKey { get; }
        public int priority { get; set; }
        public bool heldKeyRefiresAction { get; set; }

        // This is the action to invoke. Only leaf nodes (That is, nodes with no children) can have actions set. Any non-leaf nodes will have shortcutAction = null.
        private Action shortcutAction { get; }

        // This represents branching points if we haven't finished a combination yet. Only non-leaf nodes will have children nodes. 
        public List<KeyCombinationStep> nextKeyCombinationSteps { get; } = new();

        /// <summary>
        /// Branch-node constructor: with no action, IsValidCombinationLeaf stays false for this
        /// node whatever children it has. Priority stays 0 and refiring stays off.
        /// </summary>
        public KeyCombinationStep(KeysAndMouseActions currentKey)
        {
            this.currentKey = currentKey;
        }

        public KeyCombinationStep(KeysAndMouseActions currentKey, Action shortcutAction, int priority,
            bool heldKeyRefiresAction)
        {
            this.currentKey = currentKey;
            this.shortcutAction = shortcutAction;
            this.priority = priority;
            this.heldKeyRefiresAction = heldKeyRefiresAction;
        }

        public void FireAction()
        {
            // Null-conditional, so firing a branch node does nothing.
            shortcutAction?.Invoke();
        }

        public bool IsValidCombinationLeaf()
        {
            // Both conditions are required, so a childless node built without an action is not a
            // valid leaf.
            return nextKeyCombinationSteps.Count == 0 && shortcutAction != null;
        }
    }
}
