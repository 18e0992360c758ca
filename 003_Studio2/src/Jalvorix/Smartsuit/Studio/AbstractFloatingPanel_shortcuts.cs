/*
 * Popup panels subscribe to the close-popup and go-to-dashboard keyboard shortcuts when they open
 * and release them when they close, keeping each subscription token so it can be unsubscribed
 * later. Both handlers do nothing when BlockActionInStates reports the action blocked, with
 * recording and loading both disallowed. Close-popup goes through TryClosingFloatingPanel, while
 * go-to-dashboard calls CloseFloatingPanel directly.
 */
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Jalvorix.Smartsuit.Studio
{
    public abstract class PopupFloatingPanelSerializedProperty : FloatingPanelSerializedProperty
    {
        private ShortcutSubscriptionToken _closePopupSubscriptionToken;
        private ShortcutSubscriptionToken _gotoDashboardSubscriptionToken;

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();

            // Globally subscribe to keyboard shortcuts
            if (StudioRuntimeUnity.shortcutsManager != null)
            {
                // The null checks stop a repeated open from subscribing twice; a token left over
                // from an earlier open is kept and reused.
                if (_closePopupSubscriptionToken == null)
                    _closePopupSubscriptionToken =
                        StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("close-popup",
                            ClosePopUpAction);
                if (_gotoDashboardSubscriptionToken == null)
                    _gotoDashboardSubscriptionToken =
                        StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("go-to-dashboard",
                            GoToDashboardAction);
            }

            RaiseOnValueChanged();
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();

            // Release keyboard subscriptions
            if (StudioRuntimeUnity.shortcutsManager != null)
            {
                if (_closePopupSubscriptionToken != null)
                {
                    StudioRuntimeUnity.shortcutsManager.UnsubscribeFrom(_closePopupSubscriptionToken);
                    // The token is cleared after unsubscribing so that the next open subscribes
                    // again.
                    _closePopupSubscriptionToken = null;
                }

                if (_gotoDashboardSubscriptionToken != null)
                {
                    StudioRuntimeUnity.shortcutsManager.UnsubscribeFrom(_gotoDashboardSubscriptionToken);
                    _gotoDashboardSubscriptionToken = null;
                }
            }
        }

        private void ClosePopUpAction()
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates(allowWhileRecording: false, allowWhileLoading: false))
                return;

            TryClosingFloatingPanel();
        }

        private void GoToDashboardAction()
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates(allowWhileRecording: false, allowWhileLoading: false))
                return;

            CloseFloatingPanel();
        }
    }
}
