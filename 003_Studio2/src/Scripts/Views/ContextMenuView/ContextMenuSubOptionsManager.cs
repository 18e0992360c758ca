/*
 * Builds context-menu entry views. As each entry is created, it passes the stored logger to the
 * entry and relays the entry's selection event as its own, with itself as sender. The relay is
 * removed when the entry is destroyed. Initialize sets the logger, so entries created before it
 * receive whatever _logger held then.
 */
using System;
using Serilog;
using Studio2.Scripts.Models;

namespace Studio2.Scripts.Views.ContextMenuView
{
    public class ContextMenuSubOptionsManager : EntryGenericInstancer<ContextMenuViewEntry>
    {
        public event EventHandler<ContextMenuItemSelectedEventArgs> onContextMenuEntrySelected;

        ILogger _logger;

        protected override void OnEntryToBeCreated(ContextMenuViewEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            
            entry.Initialize(_logger);

            entry.onContextMenuEntrySelected += Entry_onContextMenuEntrySelected;
        }
        protected override void OnEntryToBeDestroyed(ContextMenuViewEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);

            entry.onContextMenuEntrySelected -= Entry_onContextMenuEntrySelected;
        }

        public void Initialize(ILogger logger)
        {
            _logger = logger;
        }

        //========= Event handlers

        void Entry_onContextMenuEntrySelected(object sender, ContextMenuItemSelectedEventArgs e)
        {
            // Replaces the entry as sender with this manager, so listeners subscribe once here
            // rather than per entry.
            onContextMenuEntrySelected?.Invoke(this, e);
        }
    }
}
