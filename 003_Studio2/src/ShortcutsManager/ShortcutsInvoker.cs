using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Helper;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Studio2.Scripts.Managers.ShortcutsManager
{
    /// <summary>
    /// Matches key presses against a tree of KeyCombinationStep nodes, one level per key. Siblings
    /// share a key only when they differ by priority, and that can only happen at the final key of
    /// a subscription. Pressed keys are kept in order so the match state can be rebuilt after any
    /// release.
    /// </summary>
    public class ShortcutsInvoker
    {
        /// <summary>
        /// Null means the next key is looked up among the root steps. Otherwise it is the last
        /// matched non-leaf step.
        /// </summary>
        public KeyCombinationStep currentCombinationStep = null;
        private readonly List<KeyCombinationStep> rootKeyCombinationSteps = new List<KeyCombinationStep>();
        private readonly List<KeysAndMouseActions> pressedKeysInOrder = new List<KeysAndMouseActions>();
        /// <summary>
        /// Keys in this set never send a release, so each one is released right after its press is
        /// processed.
        /// </summary>
        private readonly HashSet<KeysAndMouseActions> keysWithNoReleasedState;

        private ILogger _logger;
        
        public ShortcutsInvoker(HashSet<KeysAndMouseActions> keysWithNoReleasedState)
        {
            _logger = Logger.GetLogger<ShortcutsInvoker>();
            this.keysWithNoReleasedState = keysWithNoReleasedState;
        }

        /// <summary>
        /// All the current key-combination shortcuts are in a linked-list-esque format that contains the following fields:
        /// "currentKey" that is the current expected key in a combination,
        /// "nextKeyCombinationSteps" that is a java-like list of arbitrary length to create as many child branches as required.
        /// "priority" that determines the top-priority for multiple combos starting with the same key combination
        /// Once a key is invalid, the listener is reset and the scanning of input continues until a new key combination shortcut is matched. 
        /// </summary>

        /// <summary>
        /// Example key combination: CTRL + Q + A
        /// That specific code should be called like this:
        /// invoker.SetKeyCombinationShortcuts(
        ///     new List<KeysAndMouseActions>
        ///     {
        ///         KeysAndMouseActions.LeftControl,
        ///         KeysAndMouseActions.Q,
        ///         KeysAndMouseActions.A
        ///     },
        /// ()=>
        /// {
        ///     //Do Whatever you need here when the shortcut is completed/matched.
        /// });
        /// </summary>
        /// <param name="inputKeyCombinationList"></param>
        /// <param name="shortcutAction"></param>
        /// <param name="refireIfHeld"></param>
        /// <param name="priority"></param>
        public bool SubscribeToShortcut(List<KeysAndMouseActions> inputKeyCombinationList, Action shortcutAction, bool refireIfHeld = false, int priority = 0)
        {
            // Intermediate keys reuse the first existing step with that key, whatever its
            // priority, so only the final key can get several same-key siblings. An empty list
            // adds nothing and still returns true.
            List<KeyCombinationStep> currentCombinationStepkeyList = rootKeyCombinationSteps;
            for (int i = 0; i < inputKeyCombinationList.Count; i++)
            {
                if (i == inputKeyCombinationList.Count - 1)
                {
                    KeysAndMouseActions key = inputKeyCombinationList[i];

                    // The same key with a different priority is allowed and is kept as a sibling.
                    // At match time the highest priority wins.
                    if (currentCombinationStepkeyList.Exists((combinationTest) => combinationTest.currentKey == key && combinationTest.priority == priority))
                    {
                        _logger.Warning("Shortcuts Manager: Tried to add Shortcut Combination with the same priority");
                        return false;
                    }

                    KeyCombinationStep newCombinationStepKey = new KeyCombinationStep(key, shortcutAction, priority, refireIfHeld);
                    currentCombinationStepkeyList.Add(newCombinationStepKey);
                }
                else
                {
                    KeyCombinationStep newCombinationStepKey = currentCombinationStepkeyList
                        .Find((combinationStep)=> combinationStep.currentKey == inputKeyCombinationList[i]);
                        
                    if (newCombinationStepKey == null)
                    {
                        newCombinationStepKey = new KeyCombinationStep(inputKeyCombinationList[i]);
                        currentCombinationStepkeyList.Add(newCombinationStepKey);
                    }

                    currentCombinationStepkeyList = newCombinationStepKey.nextKeyCombinationSteps;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Tries to find the highest priority in a given combination, and then tries to set it as top-priority in the invoker. returns the priority used or -1 if something failed.
        /// </summary>
        public int SubscribeToShortcutWithTopPriority(List<KeysAndMouseActions> inputKeyCombinationList, Action shortcutAction)
        {
            // This is one above the highest priority already used by the same final key under the
            // same path, or 1 when the path is not subscribed yet. Example: siblings with
            // priorities 0 and 2 give 3.
            int priority = CalculateTopPriorityForKeyCombination(inputKeyCombinationList);
            
            // Held-key refiring is always off for shortcuts added this way.
            if (!SubscribeToShortcut(inputKeyCombinationList, shortcutAction, false, priority))
            {
                return -1;
            }

            return priority;
        }

        public void UnsubscribeFromShortcut(List<KeysAndMouseActions> inputKeyCombinationList, int priority = 0)
        {
            // The stack follows the first matching step on each level, so its top may be a sibling
            // with another priority. The priority argument picks the right one below. The leaf is
            // on top and the root step is at the bottom.
            var combinationToDelete = GenerateKeyCombinationStack(rootKeyCombinationSteps, inputKeyCombinationList);

            if (combinationToDelete == null)
            {
                throw new ShortcutManagerException("Shortcuts Invoker: Tried to unsubscribe from a non-existing key combination.");
            }

            KeyCombinationStep keyToDelete = null;
            // The first pass takes the leaf. Each later pass detaches the childless step from its
            // parent and moves up. The walk stops at the first ancestor that still has other
            // children.
            while (combinationToDelete.Count > 0)
            {
                if (keyToDelete == null)
                {
                    keyToDelete = combinationToDelete.Pop();
                    List<KeyCombinationStep> parentKeyList;
                    if (combinationToDelete.Count > 0)
                    {
                        parentKeyList = combinationToDelete.Peek().nextKeyCombinationSteps;
                    }
                    else
                    {
                        parentKeyList = rootKeyCombinationSteps;
                    }
                    
                    var keysToRemove = parentKeyList.FindAll((key) => key.currentKey == keyToDelete.currentKey); //We start by checking if there are specific priorities being used for the current key.
                    
                    // With a single match the priority argument is ignored, and that step is the
                    // one removed.
                    if (keysToRemove?.Count > 1)
                    {
                        keyToDelete = keysToRemove.Find((key) => key.priority == priority); //If we found more than one possible key to remove, we select the one with the specified priority,
                    }

                    // Only a full combination can be unsubscribed. A prefix of a longer shortcut
                    // throws here.
                    if (keyToDelete?.nextKeyCombinationSteps?.Count > 0)
                    {
                        throw new ShortcutManagerException("Shortcut Manager: Last key of to-delete combination was not leaf key!");
                    }
                }
                else if (keyToDelete?.nextKeyCombinationSteps?.Count == 0) 
                {
                    // The loop condition keeps the stack non-empty, so Peek returns the parent of
                    // keyToDelete.
                    combinationToDelete.Peek()?.nextKeyCombinationSteps.Remove(keyToDelete);
                    keyToDelete = combinationToDelete.Pop();
                }
                else
                {
                    break;
                }
            }

            // Root steps have no parent on the stack, so the loop never detaches them; this
            // removes the root step if it ended childless. Example: unsubscribing LeftControl+Q+A
            // with nothing else under LeftControl removes A, then Q, then LeftControl here. A
            // one-key combination comes here straight after the first pass.
            if (keyToDelete != null && rootKeyCombinationSteps.Contains(keyToDelete))
            {
                if (keyToDelete.nextKeyCombinationSteps?.Count == 0)
                {
                    rootKeyCombinationSteps.Remove(keyToDelete);
                }
            }
        }

        /// <summary>
        /// Communicates to the invoker that there was an event for a pressed key/mouse action, and it will try to either match an existing shortcut, or clear up 
        /// the queue if shortcut matching fails.
        /// </summary>
        /// <param name="pressedKeys"></param>
        /// <param name="isRecreationOfPreviousKeyPresses"></param>
        public void ProcessPressedKeys(List<KeysAndMouseActions> pressedKeys, bool isRecreationOfPreviousKeyPresses = false, bool isHeldKeyProcess = false)
        {
            // Each key advances the match by at most one level from currentCombinationStep.
            foreach (KeysAndMouseActions pressedKey in pressedKeys)
            {
                // Replays pass pressedKeysInOrder itself, so adding here would duplicate keys and
                // change the list being enumerated. Held refires repeat a key that is already
                // recorded.
                if (!isRecreationOfPreviousKeyPresses && !isHeldKeyProcess)
                {
                    AddToEndOfPressedKeysQueue(pressedKey);
                }

                List<KeyCombinationStep> keyCombinationStepList = null;

                if (currentCombinationStep == null) //If there is no current combination step, then start by fetching from the beginning
                {
                    keyCombinationStepList = rootKeyCombinationSteps;
                }
                else
                {
                    keyCombinationStepList = currentCombinationStep.nextKeyCombinationSteps; //just pick the next step in the shortcuts in the current combination step
                }

                KeyCombinationStep currentStep = null;
                foreach (KeyCombinationStep keyStep in keyCombinationStepList) //Now fetch the KeyCombinationStep that matches the current pressed key (note that there could be multiple priorities, in that case we choose the one with the highest priority from those available.)
                {
                    if (keyStep.currentKey == pressedKey)
                    {
                        // The strict comparison keeps the step added first when priorities are
                        // equal.
                        if (currentStep == null || keyStep.priority > currentStep.priority)
                        {
                            currentStep = keyStep;
                        }
                    }
                }

                // A key with no matching step changes nothing: the match neither advances nor
                // restarts, and the key stays in the pressed queue.
                if (currentStep != null) //if we found a step already
                {
                    if (currentStep.nextKeyCombinationSteps.Count == 0) //if this is a leaf node, as in no more steps to take
                    {
                        if (!isRecreationOfPreviousKeyPresses) //then fire the action only if it's a valid key combination chosen and not a list of old keys getting added to the list
                        {
                            if (currentStep.IsValidCombinationLeaf())
                            {
                                if (!isHeldKeyProcess) //If this is not a process triggered by a held key
                                {
                                    currentStep.FireAction();
                                }
                                else //If it IS triggered by a held key, only fire action if the current step actually allows it
                                {
                                    if (currentStep.heldKeyRefiresAction)
                                    {
                                        currentStep.FireAction();
                                    }
                                }
                            }
                            else
                            {
                                throw new ShortcutManagerException("Shortcut manager: Found non-valid combination leaf (Maybe has a null action? (Leafs should always have a valid action assigned))");
                            }
                        }
                        
                        // For held refires, currentCombinationStep stays at the leaf's parent, so
                        // the same final key matches the leaf again on each refire.
                        if (!isHeldKeyProcess)
                        {
                            //clearing out CurrentStep will trigger a deletion of all pressedKeysInOrder, but not when called from a heldKey trigger, as we want to keep looping it while held.
                            currentCombinationStep = null;
                        }
                    }
                    else //otherwise keep iterating over the next step
                    {
                        // Only non-leaf steps become current, so currentCombinationStep never
                        // points at a leaf.
                        currentCombinationStep = currentStep;
                    }
                }

                // This runs after matching, so such a key can still complete a combination before
                // it is released and the rest of the queue is replayed.
                if (IsButtonWithNoReleasedState(pressedKey))
                {
                    ProcessReleasedKey(pressedKey); //Deal with keys that need to be released immediately.
                }
            }
        }

        /// <summary>
        /// Communicates to the invoker that there was an event for a released key/mouse action. It will remove that key/mouse action from the pressed keys queue if it exists.
        /// </summary>
        /// <param name="releasedKeys"></param>
        public void ProcessReleasedKeys(List<KeysAndMouseActions> releasedKeys)
        {
            // Each released key triggers its own replay of the remaining queue.
            foreach (KeysAndMouseActions releasedKey in releasedKeys)
            {
                ProcessReleasedKey(releasedKey);
            }
        }

        /// <summary>
        /// Clears up all pressed keys and shortcut data.
        /// </summary>
        public void ClearAllShortcutData()
        {
            // This also removes every subscription, so shortcuts must be subscribed again
            // afterwards.
            rootKeyCombinationSteps.Clear();
            ClearCurrentKeysData();
        }

        /// <summary>
        /// Clears up all pressed keys data, but keeps shortcut data.
        /// </summary>
        public void ClearCurrentKeysData()
        {
            pressedKeysInOrder.Clear();
            currentCombinationStep = null;
        }

        /// <summary>
        /// Communicates to the invoker that there was an event for a released key/mouse action.
        /// </summary>
        private void ProcessReleasedKey(KeysAndMouseActions key)
        {
            RemoveFromPressedKeysQueue(key);
            currentCombinationStep = null; //restart search from the beginning every time shortcuts are changed.
                
            // The replay rebuilds the match state without firing actions or recording keys again.
            // Example: after LeftControl+Q+A fired with all three held, releasing A replays
            // LeftControl, Q and leaves the match at Q, so pressing A again fires once more.
            ProcessPressedKeys(pressedKeysInOrder, true); //Now recreate from scratch a pressed keys queue from the keys still left in the temporary cache list
        }
        
        /// <summary>
        /// Generate a KeyCombinationStep stack for a input key combination list and try to figure out the highest priority currently used from said stack.
        /// </summary>
        /// <param name="inputKeyCombinationList"></param>
        private int CalculateTopPriorityForKeyCombination(List<KeysAndMouseActions> inputKeyCombinationList)
        {
            // This follows first matches only. It is null when any key of the path is missing,
            // which leaves the result at 1.
            var comboArray = GenerateKeyCombinationStack(rootKeyCombinationSteps, inputKeyCombinationList);
            int topPriority = 0;
            if (comboArray != null)
            {
                KeysAndMouseActions lastKeyOfTheRequestedCombination = inputKeyCombinationList.Last();
                List<KeyCombinationStep> keySubList = null;
                // Pop the leaf, then the parent, whose children include every priority sibling of
                // the final key. A one-key path reads the root list instead.
                if (comboArray.Count > 1)
                {
                    comboArray.Pop();
                    keySubList = comboArray.Pop().nextKeyCombinationSteps;
                }
                else
                {
                    keySubList = rootKeyCombinationSteps;
                }
                
                // The stack was built, so at least one sibling matches and First always finds an
                // element.
                topPriority = keySubList
                    .FindAll(
                        (key) => key.currentKey == lastKeyOfTheRequestedCombination)
                    .OrderByDescending( 
                        (o)=> o.priority)
                    .First()
                    .priority;
            }
            
            return topPriority + 1;
        }

        /// <summary>
        /// Walks one level per key and takes the first step with that key, ignoring priority. It
        /// returns null as soon as a key has no step; otherwise the final key is on top. An empty
        /// key list gives an empty stack.
        /// </summary>
        private static Stack<KeyCombinationStep> GenerateKeyCombinationStack(List<KeyCombinationStep> parentList, List<KeysAndMouseActions> inputKeyCombinationList)
        {
            Stack<KeyCombinationStep> outputKeyCombinationStack = new Stack<KeyCombinationStep>();
            foreach (var inputKey in inputKeyCombinationList)
            {
                KeyCombinationStep matchingStep = parentList.Find(keyStep => keyStep.currentKey == inputKey);
                if (matchingStep == null)
                {
                    return null;
                }

                outputKeyCombinationStack.Push(matchingStep);
                parentList = matchingStep.nextKeyCombinationSteps;
            }

            return outputKeyCombinationStack;
        }
        
        private bool IsButtonWithNoReleasedState(KeysAndMouseActions key)
        {
            return keysWithNoReleasedState.Contains(key);
        }

        private void AddToEndOfPressedKeysQueue(KeysAndMouseActions pressedKey)
        {
            pressedKeysInOrder.Add(pressedKey);
        }

        /// <summary>
        /// Given a released key at least in the middle of a combo, recreate the queue up until that point.
        /// </summary>
        /// <param name="releasedKey"></param>
        private void RemoveFromPressedKeysQueue(KeysAndMouseActions releasedKey)
        {
            // List.Remove drops only the first occurrence, so a key recorded twice stays in the
            // queue once. A key that is not in the queue is ignored.
            pressedKeysInOrder.Remove(releasedKey);
        }

        /// <summary>
        /// Recursive call to figure out all the active valid shortcuts currently loaded in the invoker. This method is intended for debugging only.
        /// </summary>
        /// <param name="allCurrentShortcuts"></param>
        /// <param name="keyCombinationSteps"></param>
        /// <param name="currentKeyCombinationStep"></param>
        private void GetValidKeyCombination(List<List<KeyCombinationStep>> allCurrentShortcuts, List<KeyCombinationStep> keyCombinationSteps, KeyCombinationStep currentKeyCombinationStep)
        {
            // Each branch recurses on its own copy of the path, so sibling branches do not share
            // entries. Recursion stops at the first step for which IsValidCombinationLeaf is true.
            keyCombinationSteps.Add(currentKeyCombinationStep);

            if (currentKeyCombinationStep.IsValidCombinationLeaf())
            {
                allCurrentShortcuts.Add(keyCombinationSteps);
                return;
            }
            else
            {
                foreach (KeyCombinationStep keyCombinationStep in currentKeyCombinationStep.nextKeyCombinationSteps)
                {
                    List<KeyCombinationStep> keyCombinationStepsCopy = new List<KeyCombinationStep>();
                    keyCombinationStepsCopy.AddRange(keyCombinationSteps);
                    GetValidKeyCombination(allCurrentShortcuts, keyCombinationStepsCopy, keyCombinationStep);
                }
            }
        }

        /// <summary>
        /// Get all the current shortcuts loaded up in the invoker. This method is intended for debugging only.
        /// </summary>
        public void GetAllCurrentShortcuts()
        {
            // Output goes only to the Debug log and nothing is returned. Example line: "Shortcut:
            // LeftControl + Q + A".
            List<List<KeyCombinationStep>> allCurrentShortcuts = new List<List<KeyCombinationStep>>();

            foreach (KeyCombinationStep step in rootKeyCombinationSteps)
            {
                GetValidKeyCombination(allCurrentShortcuts, new List<KeyCombinationStep>(), step);
            }

            _logger.Debug("-- List of current shortcuts --");
            foreach (List<KeyCombinationStep> shortcutStepList in allCurrentShortcuts)
            {
                string shortcutString = "";
                for (var i = 0; i < shortcutStepList.Count; i++)
                {
                    KeyCombinationStep keyStep = shortcutStepList[i];
                    shortcutString += $"{keyStep.currentKey}";
                    if (i != shortcutStepList.Count - 1)
                    {
                        shortcutString += " + ";
                    }
                }
                _logger.Debug("Shortcut: " + shortcutString);
            }
            _logger.Debug("-- End of list --");
        }
    }
}
