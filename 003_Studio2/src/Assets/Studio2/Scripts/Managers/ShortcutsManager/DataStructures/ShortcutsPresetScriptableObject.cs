/*
 * Stores a full shortcut preset as a Unity asset: one global context plus a dictionary of further
 * contexts keyed by their type. The contexts are linked into a tree through each context's list of
 * child types. Initialize has to run after loading and before any lookup, since it creates the
 * logger, writes each context's type back from its key and sets parent types by walking the tree
 * down from the global context. The remaining methods resolve contexts by type, gather named
 * groups over a context and its descendants, and search every context for a shortcut by action
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Serilog;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.Managers.ShortcutsManager.DataStructures
{
    [CreateAssetMenu(fileName = "New Shortcuts", menuName = "Scriptable Objects/Keyboard Shortcut", order = 1)]
    public class ShortcutsPresetScriptableObject : ScriptableObject
    {
        [SerializeField] 
        private ShortcutContext globalContext = new();
        
        [SerializeField]
        private SerializedDictionary<ShortcutContextType, ShortcutContext> shortcutsContextDictionary = new();
        
        private ILogger _logger;
        
        public event EventHandler onShortcutsChanged;
        
        /// <summary>
        /// The logger is created first because the recursive walk below logs any missing child
        /// types.
        /// </summary>
        public void Initialize()
        {
            _logger = Logger.GetLogger<ShortcutsPresetScriptableObject>().WithUnityContext(this);
            
            // Set base contexts
            globalContext.SetContextType(ShortcutContextType.Global);
            
            // Context types are not serialized, so each dictionary key becomes its context's type.
            foreach (var shortcutContextType in shortcutsContextDictionary.Keys)
            {
                shortcutsContextDictionary[shortcutContextType].SetContextType(shortcutContextType);
            }

            // Only contexts reachable from the global context's children get a parent type, and
            // any other entry keeps its default.
            SetShortcutContextVariablesRecursively(globalContext);
        }

        /// <summary>
        /// Unlike GetContext, this does not catch or log a missing non-global type.
        /// </summary>
        public ShortcutContext GetContextFromType(ShortcutContextType type)
        {
            if (type == ShortcutContextType.Global)
            {
                return globalContext;
            }
            
            return shortcutsContextDictionary[type];
        }

        public ShortcutContext GetGlobalContext()
        {
            return globalContext;
        }

        public IReadOnlyList<ShortcutContext> GetGlobalContextChildren()
        {
            List<ShortcutContext> childContexts = new List<ShortcutContext>();
            foreach (var childContext in globalContext.GetChildContextsTypes())
            {
                childContexts.Add(GetContextFromType(childContext));
            }
            return childContexts;
        }
        
        public ShortcutContext GetContext(ShortcutContextType contextType)
        {
            // The dictionary is checked before Global, so a Global entry stored there would be
            // returned instead of globalContext.
            if (shortcutsContextDictionary.ContainsKey(contextType))
            {
                return shortcutsContextDictionary[contextType];
            }

            if (contextType == ShortcutContextType.Global)
            {
                return globalContext;
            }

            _logger.Error("ShortcutsPresetScriptableObject: The requested context: " + contextType + " could not be " +
                "found in the flattened Dictionary of contexts. Maybe it wasn't properly set, or there is a problem " +
                    "with the data initialization methods.");

            return null;
        }

        /// <summary>
        /// Parents are not linked until Initialize runs.
        /// </summary>
        public void SetShortcutContexts(List<ShortcutContext> shortcutContexts)
        {
            foreach (var shortcutContext in shortcutContexts)
            {
                shortcutsContextDictionary.Add(shortcutContext.GetContextType(), shortcutContext);
            }
        }
        
        /// <summary>
        /// Searches the global context first and then the dictionary's contexts, returning the
        /// first combination whose action name matches. If nothing matches, First throws
        /// InvalidOperationException.
        /// </summary>
        public ShortcutCombination GetShortcutByActionName(string actionName)
        {
            var shortcutCombinations = new List<ShortcutCombination>();
            shortcutCombinations.AddRange(globalContext.GetAllContextsShortcutCombinations());
            
            foreach (var contextShortcuts in shortcutsContextDictionary.Values)
            {
                shortcutCombinations.AddRange(contextShortcuts.GetAllContextsShortcutCombinations());
            }

            return shortcutCombinations.First(x => x.GetShortcutName() == actionName);
        }

        /// <summary>
        /// Collects the context's own groups, then, when includeChildrenContexts is true, each
        /// child's groups recursively in child order. For A with child B whose child is C, the
        /// result is A's, then B's, then C's groups. Passing false stops at the given context.
        /// </summary>
        public List<ShortcutGroup> GetNamedShortcutGroups(ShortcutContextType contextType, bool includeChildrenContexts = true)
        {
            List<ShortcutGroup> namedShortcutGroups = new List<ShortcutGroup>();
            ShortcutContext currentContext = GetContextFromType(contextType);

            namedShortcutGroups.AddRange(currentContext.GetNamedShortcutGroups());

            if (includeChildrenContexts)
            {
                foreach (var childContextType in currentContext.GetChildContextsTypes())
                {
                    namedShortcutGroups.AddRange(GetNamedShortcutGroups(childContextType));
                }
            }
            
            return namedShortcutGroups;
        }
        
        /// <summary>
        /// A child type missing from the dictionary is logged and skipped together with its whole
        /// subtree.
        /// </summary>
        private void SetShortcutContextVariablesRecursively(ShortcutContext context)
        {
            foreach (var childrenContextType in context.GetChildContextsTypes())
            {
                if (!shortcutsContextDictionary.ContainsKey(childrenContextType))
                {
                    _logger.Error("Context type isn't defined in dictionary: " + Enum.GetName(typeof(ShortcutContextType), childrenContextType));
                    continue;
                }

                var currentContext = shortcutsContextDictionary[childrenContextType];
                currentContext.SetParentContext(context.GetContextType());

                if (currentContext.GetChildContextsTypes().Count > 0)
                {
                    SetShortcutContextVariablesRecursively(currentContext);
                }
            }
        }

        private void ShortcutContext_OnShortcutsChanged(object sender, EventArgs e)
        {
            onShortcutsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
