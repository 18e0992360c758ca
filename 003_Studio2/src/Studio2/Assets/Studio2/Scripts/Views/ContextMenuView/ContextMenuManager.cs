/*
 * Builds the rows of a context menu and runs the action of whichever row, or nested sub-row,
 * reports a selection. When a row is created it gets the logger and a selection subscription, and
 * the subscription is removed when the row is destroyed. After the action runs, listeners of
 * onRequestCloseContextMenu are asked to close the menu if the item wants that.
 */
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Serilog;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.Models;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.UI.MessageBox;
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.ContextMenuView
{
    public class ContextMenuViewManager : EntryGenericInstancer<ContextMenuViewEntry>
    {
        public event EventHandler onRequestCloseContextMenu;


        private Serilog.ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ContextMenu>().WithUnityContext(this);
        }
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

        private void Entry_onContextMenuEntrySelected(object sender, ContextMenuItemSelectedEventArgs e)
        {
            try
            {
                // An item without an action still reaches the close step.
                e.ItemAction?.Invoke();
            }
            catch (ErrorCodeException ex)
            {
                ErrorPopupPanel.ShowMessage(ex, this.transform);
            }
            catch (Exception ex)
            {
                // Errors without their own code are shown as UNKNOWN. The finally block still
                // runs, so a failing action does not keep the menu open.
                ErrorPopupPanel.ShowMessage(ErrorCode.UNKNOWN, ex, this.transform);
            }
            finally
            {
                if (e.CloseContextMenu)
                {
                    this.onRequestCloseContextMenu?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void OnMenuClosed()
        {
            // Lets each row close its open submenu panel.
            foreach (var entry in this.entries)
            {
                entry.OnMenuClosed();
            }
        }
    }
}
