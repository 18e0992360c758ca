/*
 * Shows one of a fixed set of generic popups, chosen by a GenericPopups value. SetTypeAndOpen
 * stores the type and opens the panel. OnPanelOpen then uses switch expressions on that type to
 * fill in the title, the description and up to two actions. It also records a shown event for
 * tracking and raises a change notification. The Invoke methods run the chosen action and record
 * the click.
 */
using System;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.SceneView.UI;
using Assets.Studio2.Scripts.UI;
using Studio2.Scripts.Utilities;

namespace Studio2.Scripts.UI.Elements
{
    public class GenericFloatingPanel : PopupFloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.GENERIC_POPUP;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager = null!;

        /// <summary>
        /// Set in OnPanelOpen, so it holds no valid text until the panel has been opened once.
        /// </summary>
        public string TitleText { get; private set; } = null!;

        public string DescriptionText { get; private set; } = null!;
        private GenericPopups _popupType = GenericPopups.NONE;

        private PopupAction? _primaryAction = null;
        private PopupAction? _secondaryAction = null;

        public string? PrimaryActionText => _primaryAction?.Text;
        public string? SecondaryActionText => _secondaryAction?.Text;

        public bool HasPrimaryAction => _primaryAction != null;
        public bool HasSecondaryAction => _secondaryAction != null;
        public bool HasAnyAction => HasPrimaryAction || HasSecondaryAction;

        /// <summary>
        /// Requires a type other than NONE, so the panel has to be opened through SetTypeAndOpen
        /// rather than opened directly.
        /// </summary>
        protected override void OnPanelOpen()
        {
            if (_popupType == GenericPopups.NONE)
                throw new InvalidOperationException("Popup type must be set before opening.");
            
            base.OnPanelOpen();
            TitleText = GetTitleText();
            DescriptionText = GetDescriptionText();
            _primaryAction = GetPrimaryAction();
            _secondaryAction = GetSecondaryAction();
            
            _mixPanelTrackingManager.TrackGenericPopupShown(_popupType);
            
            // Raised last, so listeners read the title, description and actions already set for
            // the current type.
            RaiseOnValueChanged();
        }

        public void SetTypeAndOpen(GenericPopups popupType)
        {
            _popupType = popupType;
            OpenFloatingPanel();
        }

        /// <summary>
        /// A type without a matching arm throws NotImplementedException carrying the panel
        /// identity, not the popup type. GetDescriptionText behaves the same way.
        /// </summary>
        public string GetTitleText()
        {
            return _popupType switch
            {
                GenericPopups.STUDIO_UPDATE_AVAILABLE => "You're running an older version of Jalvorix Studio",
                GenericPopups.SMARTGLOVES_SANE_INFO => "Smartglove/Coil Pro EMF sensor version issue",
                _ => throw new NotImplementedException(Identity.ToString()),
            };
        }

        public string GetDescriptionText()
        {
            return _popupType switch
            {
                GenericPopups.STUDIO_UPDATE_AVAILABLE => "You are using an outdated version of Jalvorix Studio, which might result in missing features or bugs that have since been fixed.\n\nRun the installed Jalvorix Studio application to have it auto-update, or download Jalvorix Studio from vendor.example and re-install it.",
                GenericPopups.SMARTGLOVES_SANE_INFO => "Some older versions of the Smartglove may contain a version of the Coil Pro EMF sensor that can lead to more jittery and noisy data.\n\nPlease contact support to check if your Smartglove is eligible for a replacement.",
                _ => throw new NotImplementedException(Identity.ToString()),
            };
        }

        /// <summary>
        /// Types without a matching arm get no primary action, so HasPrimaryAction is false for
        /// them.
        /// </summary>
        public PopupAction? GetPrimaryAction()
        {
            return _popupType switch
            {
                GenericPopups.STUDIO_UPDATE_AVAILABLE => new PopupAction("Download Jalvorix Studio", () => UrlHyperlink.OpenUrl("https://www.vendor.example/products/studio/download")),
                GenericPopups.SMARTGLOVES_SANE_INFO => new PopupAction("Contact Support", () => UiUtilities.OpenArticle(HelpArticles.HELP_CENTER_NEW_REQUEST)),
                _ => null,
            };
        }

        public PopupAction? GetSecondaryAction()
        {
            // The only arm is the discard, so every type yields null and HasSecondaryAction is
            // false.
            return _popupType switch
            {
                _ => null,
            };
        }

        /// <summary>
        /// Throws when there is no primary action. The click is tracked only after the action
        /// returns, so an action that throws is not tracked.
        /// </summary>
        public void InvokePrimaryAction()
        {
            if (!HasPrimaryAction)
                throw new InvalidOperationException("Cannot invoke a null primary action");
            _primaryAction!.Action();
            _mixPanelTrackingManager.TrackGenericPopupButtonClicked(_popupType);
        }

        /// <summary>
        /// Works like InvokePrimaryAction and reports through the same click-tracking call.
        /// </summary>
        public void InvokeSecondaryAction()
        {
            if (!HasSecondaryAction)
                throw new InvalidOperationException("Cannot invoke a null secondary action");
            _secondaryAction!.Action();
            _mixPanelTrackingManager.TrackGenericPopupButtonClicked(_popupType);
        }
    }
}
