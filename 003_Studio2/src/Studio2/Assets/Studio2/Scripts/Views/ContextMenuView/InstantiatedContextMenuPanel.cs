/*
 * Submenu panel spawned by a context menu row: it shows the row's sub-options through its own
 * sub-options manager and relays that manager's selections upward. The manager is bound once in
 * Awake to _subOptions, so OpenInstantiatedPanelWithData refills that same list instead of
 * replacing it.
 */
using Jalvorix.Smartsuit.Studio;
using Entities.Abstractions.Generics;
using Serilog;
using Assets.Studio2.Scripts.Managers;
namespace Studio2.Scripts.Views.ContextMenuView
{
    using Studio2.Scripts.Models.Sources.ContextMenu;
    using UnityEngine;

    public class InstantiatedContextMenuPanel : PopupFloatingPanelSerializedProperty
    {
        [SerializeField]
        private ContextMenuSubOptionsManager _contextMenuSubOptionsManager;

        /// <summary>
        /// Kept as one instance for the panel's whole lifetime, because the manager holds it as its
        /// data source.
        /// </summary>
        private readonly EventList<IContextMenuItem> _subOptions = new EventList<IContextMenuItem>();
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.INSTANTIATED_CONTEXT_MENU_VIEW;
        private Serilog.ILogger _logger;
        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ContextMenu>().WithUnityContext(this);
            _contextMenuSubOptionsManager.Initialize(_logger);
            _contextMenuSubOptionsManager.SetDataSource(_subOptions);
            // Selections are raised again with the same args, so the parent row can decide whether
            // to close this panel.
            _contextMenuSubOptionsManager.onContextMenuEntrySelected += ContextMenuSubOptionsManager_onContextMenuEntrySelected;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _contextMenuSubOptionsManager.onContextMenuEntrySelected -= ContextMenuSubOptionsManager_onContextMenuEntrySelected;
        }

        private void ContextMenuSubOptionsManager_onContextMenuEntrySelected(object sender, ContextMenuItemSelectedEventArgs e)
        {
            onContextMenuEntrySelected?.Invoke(this, e);
        }

        public event System.EventHandler<ContextMenuItemSelectedEventArgs> onContextMenuEntrySelected;

        /// <summary>
        /// Only swaps the data; showing the panel is left to the caller.
        /// </summary>
        public void OpenInstantiatedPanelWithData(EventList<IContextMenuItem> subOptionData)
        {
            _subOptions.Clear();
            _subOptions.AddRange(subOptionData);
        }

        public void OnMenuClosed()
        {
            CloseFloatingPanel();
        }
    }
}
