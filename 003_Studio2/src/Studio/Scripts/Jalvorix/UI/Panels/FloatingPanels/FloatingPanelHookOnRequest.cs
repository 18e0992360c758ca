/*
 * Lets several hooks share one panel identity. A static map remembers which hook last called
 * GrabControl for each identity, and only that hook positions the panel. GrabControl shows the
 * panel, raises onPanelOpened and subscribes to the panel's close event; that event raises
 * onPanelClosed and then unsubscribes. Positioning moves the panel onto this hook, optionally sets
 * its pivot, and for the import-popup variant re-centres and then shifts the "Scroller" child
 * before ConstrainInScreen runs.
 */
using System;
using System.Collections.Generic;
using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels
{
    public class FloatingPanelHookOnRequest : global::Jalvorix.Smartsuit.Studio.FloatingPanelHook
    {
        public event EventHandler<FloatingPanel> onPanelOpened;
        public event EventHandler<FloatingPanel> onPanelClosed;
        public event EventHandler<FloatingPanel> onPanelUpdatedPosition;
        [SerializeField]
        private bool _updatePivot;
        [SerializeField]
        private bool IsMLImportPopup;
        [SerializeField]
        private Vector2 _newPivot;

        private RectTransform ScollerRect;
        /// <summary>
        /// Shared by all instances. Entries are only added or overwritten, so a hook keeps
        /// ownership of its identity until another hook grabs it.
        /// </summary>
        private static Dictionary<FloatingPanelIdentity, FloatingPanelHookOnRequest> identityToLastRequestor
            = new Dictionary<FloatingPanelIdentity, FloatingPanelHookOnRequest>();

        public void GrabControl()
        {
            // Ownership is recorded before the panel null check, so this hook becomes the owner
            // even when it has no panel.
            if (identityToLastRequestor.ContainsKey(identity))
            {
                identityToLastRequestor[identity] = this;
            }
            else
            {
                identityToLastRequestor.Add(identity, this);
            }

            if (!panel)
            {
                return;
            }

            panel.SetPanelVisibility(true);
            onPanelOpened?.Invoke(this, panel);
            // Pairs with the unsubscribe in Panel_onPanelClose, so one close is relayed for this
            // open.
            panel.onPanelClose += Panel_onPanelClose;
        }

        private void Panel_onPanelClose(object sender, EventArgs e)
        {
            onPanelClosed?.Invoke(this, panel);
            panel.onPanelClose -= Panel_onPanelClose;
        }

        public void ClosePanel()
        {
            panel?.SetPanelVisibility(false);
        }

        public FloatingPanel GetFloatingPanel()
        {
            return panel;
        }

        protected override void UpdatePanelPosition()
        {
            // Only the most recent requester moves the panel, so hooks that share a panel do not
            // each drag it to their own position.
            if (identityToLastRequestor.ContainsKey(identity) &&
                identityToLastRequestor[identity] == this)
            {
                if (_updatePivot)
                {
                    panel.PanelTransform.pivot = _newPivot;
                }
                panel.transform.position = transform.position;
                if (IsMLImportPopup)
                {
                    // The child is looked up by name on every update.
                    ScollerRect = UnityHelper.GetRectTransform(panel.transform.Find("Scroller"));
                    // Horizontal offsets are reset to zero before TestBorders, so a shift from an
                    // earlier frame does not add up.
                    ScollerRect.offsetMin = new Vector2(0, ScollerRect.offsetMin.y);
                    ScollerRect.offsetMax = new Vector2(0, ScollerRect.offsetMax.y);

                    TestBorders(ScollerRect);
                }
                panel.ConstrainInScreen();
                onPanelUpdatedPosition?.Invoke(this, panel);
            }
        }

        /// <summary>
        /// Assumes the rect is centred on the hook's x. For example, with the hook at x 1800, a
        /// width of 400 and Screen.width 1920, the right edge is 2000, which is past 1900.
        /// xOverflow is then -100, and both offsets move the scroller 100 left without changing its
        /// width.
        /// </summary>
        void TestBorders(RectTransform panelTrans)
        {
            if (transform.position.x + panelTrans.rect.width / 2 > Screen.width - 20)
            {
                var xOverflow = -(transform.position.x + panelTrans.rect.width / 2 - (Screen.width - 20));

                ScollerRect.offsetMin = new Vector2(xOverflow, ScollerRect.offsetMin.y);
                ScollerRect.offsetMax = new Vector2(xOverflow, ScollerRect.offsetMax.y);
            }
        }
    }
}
