/*
 * Gates acceptance of the terms of use on scrolling: Start hooks the scroll rect's value-changed
 * event and OnDestroy unhooks the same listener. Each scroll position near the bottom sets
 * CanAcceptTermsOfUse, which notifies bound views. Accepting raises AcceptTermsOfUseRequested
 * before the panel asks to close, so listeners run while it is still open.
 */
using System;
using Jalvorix.Smartsuit.Studio;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI.Popups
{
    public class AcceptTermsOfUsePopupPanel : FloatingPanelSerializedProperty
    {
        [SerializeField] private ScrollRect _scrollRect;
        /// <summary>
        /// Unity's vertical normalized position is 1 at the top and 0 at the bottom, so 0.05 means
        /// the last five percent of the scroll range; for example y = 0.03 unlocks acceptance and y
        /// = 0.2 does not.
        /// </summary>
        [SerializeField] private float _threshold = .05f;

        private bool _canAcceptTermsOfUse;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.ACCEPT_TERMS_OF_USE_PANEL;

        public event EventHandler<EventArgs> AcceptTermsOfUseRequested;

        public bool CanAcceptTermsOfUse
        {
            get => _canAcceptTermsOfUse;
            private set
            {
                // Only a real change notifies; since the flag is only ever set to true, it stays
                // set once reached.
                if (_canAcceptTermsOfUse == value)
                {
                    return;
                }
                _canAcceptTermsOfUse = value;
                RaiseOnValueChanged();
            }
        }

        protected override void Start()
        {
            base.Start();

            if (_scrollRect != null)
            {
                _scrollRect.onValueChanged.AddListener(OnScrollChanged);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_scrollRect != null)
            {
                _scrollRect.onValueChanged.RemoveListener(OnScrollChanged);
            }
        }

        private void OnScrollChanged(Vector2 scrollPosition)
        {
            if (scrollPosition.y > _threshold)
            {
                return;
            }

            if (!CanAcceptTermsOfUse)
            {
                CanAcceptTermsOfUse = true;
            }
        }

        public void AcceptTermsOfUseRequest()
        {
            AcceptTermsOfUseRequested?.Invoke(this, EventArgs.Empty);
            TryClosingFloatingPanel();
        }
    }
}
