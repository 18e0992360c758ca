/*
 * Holds a context's shortcuts as named groups and serves them in two derived shapes: a flat list
 * and a dictionary keyed by group name. Each shape is built lazily and cached behind its own dirty
 * flag. Every mutating method ends in SetInternalCachedDataDirty, which marks both caches stale
 * and raises onShortcutsChanged, so the next read rebuilds from namedShortcutsGroups. Adding
 * groups through the list that GetNamedShortcutGroups returns does not mark the caches stale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Helper;
using Serilog;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.Managers.ShortcutsManager.DataStructures
{
    [Serializable]
    public abstract class ShortcutContextBase
    {
        [SerializeField] private List<ShortcutGroup> namedShortcutsGroups = new();

        private ILogger _logger;
        
        // Data setup variables
        [NonSerialized] protected bool isFlatShortcutsDataDirty = true;
        /// <summary>
        /// Both flags start true, so the first read of either cache builds it.
        /// </summary>
        [NonSerialized] protected bool isDictionaryOfNamedShortcutGroupsDirty = true;

        [NonSerialized] private List<ShortcutCombination> cachedFlatListOfShortcuts;
        private Dictionary<string, List<ShortcutCombination>> cachedDictionaryOfNamedShortcutGroups;

        public abstract string GetContextNiceName();

        public event EventHandler onShortcutsChanged;
        
        public ShortcutContextBase()
        {
            _logger = Logger.GetLogger<ShortcutContextBase>();
            isFlatShortcutsDataDirty = true;
            isDictionaryOfNamedShortcutGroupsDirty = true;
        }
        
        public ShortcutContextBase(List<ShortcutCombination> shortcutCombinations)
        {
            SetShortcutsWithoutGroup(shortcutCombinations);
        }
        
        public ShortcutContextBase(List<ShortcutGroup> shortcutGroups)
        {
            SetShortcuts(shortcutGroups);
        }

        /// <summary>
        /// Concatenates every group's shortcuts in group order, so groups A[x, y] and B[z] give x,
        /// y, z. The list is rebuilt only after a mutator has marked it dirty.
        /// </summary>
        public IReadOnlyList<ShortcutCombination> GetAllContextsShortcutCombinations()
        {
            if (!isFlatShortcutsDataDirty)
            {
                return cachedFlatListOfShortcuts;
            }

            cachedFlatListOfShortcuts =
                namedShortcutsGroups.SelectMany(shortcutGroup => shortcutGroup.shortcuts).ToList();
            isFlatShortcutsDataDirty = false;
            
            return cachedFlatListOfShortcuts;
        }

        public Dictionary<string, List<ShortcutCombination>> GetShortcutsInNamedGroupsDictionary()
        {
            if (!isDictionaryOfNamedShortcutGroupsDirty)
            {
                return cachedDictionaryOfNamedShortcutGroups;
            }

            cachedDictionaryOfNamedShortcutGroups = new Dictionary<string, List<ShortcutCombination>>();
            foreach (var shortcutGroup in namedShortcutsGroups)
            {
                // Group names are not kept unique. When two groups share a name, the first one
                // wins and the later one is only logged and left out of the dictionary, though its
                // shortcuts still appear in the flat list.
                if (!cachedDictionaryOfNamedShortcutGroups.ContainsKey(shortcutGroup.groupName))
                {
                    // The stored value is the group's own list, not a copy.
                    cachedDictionaryOfNamedShortcutGroups.Add(shortcutGroup.groupName, shortcutGroup.shortcuts);
                }
                else
                {
                    _logger.Information("BaseShortcutContext: A shortcut group with the same name already existed into the cached dictionary!");
                }
            }
            isDictionaryOfNamedShortcutGroupsDirty = false;
            
            return cachedDictionaryOfNamedShortcutGroups;
        }
        
        public List<ShortcutGroup> GetNamedShortcutGroups()
        {
            return namedShortcutsGroups;
        }

        public void SetShortcuts(List<ShortcutGroup> shortcutGroups)
        {
            namedShortcutsGroups = shortcutGroups;
            SetInternalCachedDataDirty();
        }

        public void SetShortcutsWithoutGroup(List<ShortcutCombination> shortcutCombinations)
        {
            // Wraps the whole list in a single group whose name is an empty string, which is also
            // the default group name AddShortcut targets.
            namedShortcutsGroups = new List<ShortcutGroup>() { new ShortcutGroup() {groupName = "", shortcuts = shortcutCombinations} };

            SetInternalCachedDataDirty();
        }

        public void AddShortcut(ShortcutCombination shortcutToAdd, string shortcutGroup = "")
        {
            // Matches the group by exact name. With the default empty name, shortcuts land in the
            // group SetShortcutsWithoutGroup creates, and an unknown name starts a new group.
            var existingGroup = namedShortcutsGroups.Find(c => c.groupName == shortcutGroup);

            if (existingGroup != null)
            {
                existingGroup.shortcuts.Add(shortcutToAdd);
            }
            else
            {
                namedShortcutsGroups.Add(new ShortcutGroup() {groupName = shortcutGroup, shortcuts = new List<ShortcutCombination>() { shortcutToAdd }});
            }
            
            SetInternalCachedDataDirty();
        }
        
        private void SetInternalCachedDataDirty()
        {
            isFlatShortcutsDataDirty = true;
            isDictionaryOfNamedShortcutGroupsDirty = true;
            // This is also raised from the constructors, before anyone can have subscribed, so
            // those calls notify no one.
            onShortcutsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    [Serializable]
    public class ShortcutGroup
    {
        public string groupName;
        public List<ShortcutCombination> shortcuts = new List<ShortcutCombination>();

        public ShortcutGroup(string groupName = "")
        {
            this.groupName = groupName;
        }
    }
}
