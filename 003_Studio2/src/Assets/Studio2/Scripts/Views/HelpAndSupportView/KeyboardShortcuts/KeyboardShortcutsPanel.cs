/*
 * Runs the keyboard shortcuts popup: a list of shortcut contexts and, for the selected context,
 * its named groups and their shortcuts. Start builds the context list with the global context
 * first, then builds a group-to-shortcuts dictionary for every context keyed by its nice name, and
 * shows the global context's groups. Selecting another context swaps in that context's prebuilt
 * dictionary, and opening the panel selects the current shortcut context in the list. A keyboard
 * shortcut toggles the panel; it is subscribed in Start and released in OnDestroy, and each
 * opening is tracked.
 */
using System.Collections.Generic;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts
{
    public class KeyboardShortcutsPanel : PopupFloatingPanelSerializedProperty
    {
        [SerializeField] private ShortcutContextsManager shortcutContextsManager;

        [SerializeField] private ContextGroupsManager contextGroupsManager;

        private readonly List<ShortcutContext> shortcutContextsList = new List<ShortcutContext>();
        private readonly List<ShortcutGroup> contextGroupsList = new List<ShortcutGroup>();

        private ShortcutContext selectedContext;
        /// <summary>
        /// Keyed by context nice name; filled once in Start and read by every group update.
        /// </summary>
        private readonly Dictionary<string, Dictionary<ShortcutGroup, List<ShortcutCombination>>> contextsGroupsAndShortcuts = new Dictionary<string, Dictionary<ShortcutGroup, List<ShortcutCombination>>>();

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]   
        private IStudioMixPanelTrackingManager mixPanelTrackingManager;

        public override FloatingPanelIdentity Identity
        {
            get { return FloatingPanelIdentity.KEYBOARD_SHORTCUTS_PANEL; }
        }


        protected override void Start()
        {
            base.Start();
            
            // Order matters: contexts must be listed before the dictionary is filled, and the
            // dictionary must be filled before UpdateGroupsAndShortcuts looks up the selected
            // context in it.
            InitializeContexts();
            FillAllContextsShortcutsList();
            InitializeContextGroups();
            UpdateGroupsAndShortcuts();

            shortcutContextsManager.onEntrySelected += ShortcutContextsManager_onEntrySelected;

            // The same key string is used to unsubscribe in OnDestroy and must match it.
            StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("open-close-shortcuts-panel", ShortcutToggleAction);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            shortcutContextsManager.onEntrySelected -= ShortcutContextsManager_onEntrySelected;

            StudioRuntimeUnity.shortcutsManager.UnsubscribeFromKeyboardShortcut("open-close-shortcuts-panel", ShortcutToggleAction);
        }

        protected override void OnPanelOpen()
        {
            // Read before the base open logic runs, and selected in the context list only after
            // the opening is tracked.
            var currentGroupContext = StudioRuntimeUnity.shortcutsManager.GetCurrentContextType();

            base.OnPanelOpen();

            mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.KEYBOARD_SHORTCUTS_PANEL_OPENED);

            shortcutContextsManager.SelectContext(currentGroupContext);
        }

        private void ShortcutToggleAction()
        {
            // If the UI context manager reports the action as blocked in the current state, the
            // shortcut is ignored.
            if (StudioUIManager.uiContextManager.BlockActionInStates(false, true, true, true))
                return;

            ToggleOpenCloseFloatingPanel();
        }

        private void ShortcutContextsManager_onEntrySelected(object sender, ShortcutContextEntry selectedContextEntry)
        {
            // Reselecting the current context does nothing, so the group list is not rebuilt.
            if (selectedContext == selectedContextEntry.value) return;
       
            selectedContext = selectedContextEntry.value;
            UpdateGroupsAndShortcuts();

        }

        private void InitializeContexts()
        {
            selectedContext = StudioRuntimeUnity.shortcutsManager.GetCurrentShortcutsPreset().GetGlobalContext();
            shortcutContextsList.Add(selectedContext);

            var globalContextChildren =
                StudioRuntimeUnity.shortcutsManager.GetCurrentShortcutsPreset().GetGlobalContextChildren();
            // Only children whose parent is the global context and that have at least one named
            // group are listed, after the global context.
            foreach (var globalContextChild in globalContextChildren)
            {
                if (globalContextChild.GetParentContextType() == ShortcutContextType.Global)
                {
                    if (globalContextChild.GetNamedShortcutGroups().Count > 0)
                    {
                        shortcutContextsList.Add(globalContextChild);
                    }
                }
            }
            
            shortcutContextsManager.SetShortcutContexts(shortcutContextsList);
        }

        private void InitializeContextGroups()
        {
            var selectedContextShortcutsGroups = selectedContext?.GetNamedShortcutGroups();

            if(selectedContextShortcutsGroups.Count == 0)
                return;

            contextGroupsList.AddRange(selectedContextShortcutsGroups);
        }

        private void UpdateGroupsAndShortcuts()
        {
            var namedGroupsAndShortcuts =
                contextsGroupsAndShortcuts[selectedContext.GetContextNiceName()];

            contextGroupsManager.SetContextGroupsAndShortcuts(namedGroupsAndShortcuts);

        }


        /// <summary>Fills the dictionary containing all the contexts as keys, and the contexts shortcutsGroups as values</summary>
        private void FillAllContextsShortcutsList()
        {
            foreach (var shortcutContext in shortcutContextsList)
            {
                var shortcutGroupsWithShortcuts = new Dictionary<ShortcutGroup, List<ShortcutCombination>>();
                // Non-global contexts also include the global groups, so those appear under every
                // context.
                var includeGlobalGroups = shortcutContext.GetContextType() != ShortcutContextType.Global;
                var namedShortcutGroups =
                    StudioRuntimeUnity.shortcutsManager.GetNamedShortcutGroups(shortcutContext.GetContextType(), includeGlobalGroups);

                foreach (var shortcutGroup in namedShortcutGroups)
                {
                    // A group already present is skipped, so its first occurrence keeps its
                    // shortcuts.
                    if(!shortcutGroupsWithShortcuts.ContainsKey(shortcutGroup))
                        shortcutGroupsWithShortcuts.Add(shortcutGroup, shortcutGroup.shortcuts);
                }

                // Add throws on a repeated key, so each listed context needs a distinct nice name.
                contextsGroupsAndShortcuts.Add(shortcutContext.GetContextNiceName(), shortcutGroupsWithShortcuts);
            }
        }


    }
}
