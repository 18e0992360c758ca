/*
 * Adds tree structure to a shortcut context, giving each context its own type, its parent's type
 * and a list of child context types. The shortcut groups themselves live in ShortcutContextBase.
 * Children are stored only as types, so resolving them to objects and assigning parent types is
 * left to whoever holds all contexts, such as ShortcutsPresetScriptableObject.Initialize.
 * GetContextNiceName turns the type into a display label.
 */
using System;
using System.Collections.Generic;
using Entities.Abstractions.Helper;
using Serilog;
using UnityEngine;
using UnityEngine.Serialization;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.Managers.ShortcutsManager.DataStructures
{
    [Serializable]
    public class ShortcutContext : ShortcutContextBase
    {
        /// <summary>
        /// This field is not marked SerializeField, so Unity does not store it with the asset, and
        /// SetContextType has to restore it after loading.
        /// </summary>
        private ShortcutContextType contextType;
        private ShortcutContextType parentContextType;
        
        private ILogger _logger;
        
        /// <summary>
        /// Lets child lists saved under the older field name load into this one.
        /// </summary>
        [FormerlySerializedAs("childrenContextTypeChildren")] 
        [SerializeField] 
        private List<ShortcutContextType> childrenContextType = new();

        /// <summary>
        /// The base constructor has already run by this point, so both the base class and this
        /// class hold their own logger.
        /// </summary>
        public ShortcutContext()
        {
            _logger = Logger.GetLogger<ShortcutContext>();
            isFlatShortcutsDataDirty = true;
            isDictionaryOfNamedShortcutGroupsDirty = true;
        }
        
        public ShortcutContext(ShortcutContextType contextType, List<ShortcutCombination> shortcutCombinations) : base(shortcutCombinations)
        {
            this.contextType = contextType;
        }
        
        public ShortcutContext(ShortcutContextType contextType, List<ShortcutGroup> shortcutGroups) : base(shortcutGroups)
        {
            this.contextType = contextType;
        }

        /// <summary>
        /// Only the children's types are kept, not the passed objects, so each child must also be
        /// registered wherever lookups by type happen.
        /// </summary>
        public ShortcutContext(ShortcutContextType contextType, List<ShortcutContext> childContexts)
        {
            this.contextType = contextType;
            foreach (var childContext in childContexts)
            {
                childrenContextType.Add(childContext.GetContextType());
            }

            isFlatShortcutsDataDirty = true;
            isDictionaryOfNamedShortcutGroupsDirty = true;
        }

        /// <summary>
        /// A type already in the list is rejected and an error is logged instead, which keeps child
        /// types unique.
        /// </summary>
        public void AddChildContextType(ShortcutContextType childType)
        {
            if (!childrenContextType.Contains(childType))
            {
                childrenContextType.Add(childType);
            }
            else
            {
                _logger.Error("Children contexts of {@ChildrenContexts} already contain {ChildType}", childrenContextType, childType);
            }
        }

        public ShortcutContextType GetContextType()
        {
            return contextType;
        }

        public void SetContextType(ShortcutContextType contextType)
        {
            this.contextType = contextType;
        }

        public List<ShortcutContextType> GetChildContextsTypes()
        {
            return childrenContextType;
        }

        public virtual void SetParentContext(ShortcutContextType parentContextType)
        {
            this.parentContextType = parentContextType;
        }

        public ShortcutContextType GetParentContextType()
        {
            return parentContextType;
        }

        public override string GetContextNiceName()
        {
            return ConvertContextTypeToNiceName(contextType);
        }

        /// <summary>
        /// Any type without a case here gets an empty label.
        /// </summary>
        private string ConvertContextTypeToNiceName(ShortcutContextType context)
        {
            switch (context)
            {
                case ShortcutContextType.Global:
                    return "Global";

                case ShortcutContextType.DashboardContext:
                    return "Dashboard";

                case ShortcutContextType.DashboardAssetsViewContext:
                    return "Dashboard Assets View";
                
                case ShortcutContextType.SceneContext:
                    return "Scene";
                
                case ShortcutContextType.LiveViewContext:
                    return "Live View";

                case ShortcutContextType.ClipViewContext:
                    return "Clip View";

                case ShortcutContextType.DashboardAssetViewContext:
                    return "Dashboard Asset View";

            }

            return "";
        }
    }
}
