/*
 * Drives a confirmation popup. SetValuesAndOpen stores the text and an async action and then opens
 * the panel. While the panel is open, Enter and numpad Enter are bound to OnConfirm through tokens
 * that are released on close. OnConfirm runs the action under a loading flag that blocks re-entry,
 * reports failures through ErrorPopupPanel and closes the panel in every case. Closing clears
 * every stored value, so each opening starts from the arguments of its own SetValuesAndOpen call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeDor;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.UI.MessageBox;

namespace Assets.Studio2.Scripts.UI.Elements
{
    public class ConfirmationDialogPanel : PopupFloatingPanelSerializedProperty
    {
        /// <summary>
        /// Holds exactly the shortcut subscriptions made in OnPanelOpen, so that OnPanelClose can
        /// release them and then empty the list before the next opening.
        /// </summary>
        private readonly List<ShortcutSubscriptionToken> _shortcutsSubscriptionTokens = new();
        
        private Func<Task> _confirmAction;
        /// <summary>
        /// The code reported for failures that are not an insufficient-role API error. It resets to
        /// UNKNOWN on close.
        /// </summary>
        private ErrorCode _confirmActionErrorCode;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.CONFIRMATION_DIALOG_PANEL;

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();

            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("submit-enter", OnConfirm));
            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("submit-numpad-enter", OnConfirm));
            
            // Each opening starts out interactive, and bound UI is notified through
            // RaiseOnValueChanged.
            SetIsLoading(false);
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();
            
            StudioRuntimeUnity.shortcutsManager.UnsubscribeFrom(_shortcutsSubscriptionTokens);
            _shortcutsSubscriptionTokens.Clear();
            
            // Values are cleared after the base close, so nothing from this dialog carries over
            // into the next SetValuesAndOpen.
            ClearAllValues();
        }

        public void SetValuesAndOpen(string titleText, string descriptionText, Func<Task> confirmAction, ErrorCode confirmActionErrorCode = ErrorCode.UNKNOWN, bool cannotUndo = false, bool useStudioLayoutForExceptionDialog = false)
        {
            Title = titleText;
            UseStudioLayoutForExceptionDialog = useStudioLayoutForExceptionDialog;
            Description = descriptionText;
            _confirmAction = confirmAction;
            _confirmActionErrorCode = confirmActionErrorCode;
            
            if (cannotUndo)
            {
                // Appended after the description has been assigned, so the note always follows the
                // caller's text.
                Description += "\n\nYou cannot undo this action.";
            }

            OpenFloatingPanel();
        }

        public void SetIsLoading(bool isLoading)
        {
            IsLoading = isLoading;
            // Raising the change lets bound UI re-read IsLoading and IsInteractable.
            RaiseOnValueChanged();
        }

        private void ClearAllValues()
        {
            Title = null;
            Description = null;
            IsLoading = false;
            _confirmAction = null;
            _confirmActionErrorCode = ErrorCode.UNKNOWN;
            UseStudioLayoutForExceptionDialog = false;
        }

        public string Title { get; private set; }

        /// <summary>Whether an error of the confirmed action shows in the Studio's layout, not tied to this panel.</summary>
        public bool UseStudioLayoutForExceptionDialog { get; private set; }

        public string Description { get; private set; }

        public bool IsLoading { get; private set; }

        public bool IsInteractable => !IsLoading;

        public void OnCancel()
        {
            CloseFloatingPanel();
        }

        public async void OnConfirm()
        {
            // Blocks a second confirmation while the action is still awaited, for example Enter
            // pressed twice quickly.
            if (IsLoading)
                return;
            
            try
            {
                SetIsLoading(true);

                await _confirmAction?.Invoke();
            }
            catch (Exception exception)
            {
                // A role failure always gets INSUFFICIENT_ROLE, whatever error code the caller
                // configured.
                if (exception is ApiException {Result: ApiException.ApiResult.InsufficientRole})
                {
                    // A null parent lets the error popup use the Studio layout. Otherwise it is
                    // attached to this panel's transform.
                    ErrorPopupPanel.ShowMessage(ErrorCode.INSUFFICIENT_ROLE, exception, UseStudioLayoutForExceptionDialog ? null : this.transform);
                }
                else
                {
                    ErrorPopupPanel.ShowMessage(_confirmActionErrorCode, exception, UseStudioLayoutForExceptionDialog ? null : this.transform);
                }
            }
            finally
            {
                // Runs on both success and failure, so loading is cleared and the dialog closes
                // either way.
                SetIsLoading(false);

                CloseFloatingPanel();
            }
        }
    }
}
