/*
 * Base for paywall popups. Subclasses fix the modal type and learn-more link during Awake. On each
 * open, the base reads the selected team's entitlements and derives the upgrade flag and plan
 * name. It then records a shown event and raises a value change. Each action method opens a page
 * or help article, records the action with the modal type, and closes the panel. OpenSource is
 * only set by OpenFromSource, so other ways of opening keep the previous source or null.
 */
#nullable enable
using Assets.Studio2.Scripts.UI;
using Entities.Extensions;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using StudioRuntimes.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows
{
    public abstract class PaywallModalBase : PopupFloatingPanelSerializedProperty
    {
        /// <summary>
        /// Fallback for OpenLearnMore when a subclass leaves LearnMoreLink null, empty or
        /// whitespace.
        /// </summary>
        protected const string DEFAULT_LEARN_MORE_LINK = "https://jalvorix.co/33NHDcl";

        protected string LearnMoreLink;
        protected string CurrentPlanName;
        protected bool CanUpgradePlan;
        protected IPlanEntitlements CurrentEntitlements;

        [StudioInject(StudioInjectionKey.ICommercialManager)]
        protected readonly ICommercialManager CommercialManager;

        protected PaywallModalType PaywallModalType;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        protected readonly IStudioMixPanelTrackingManager MixPanelTrackingManager;

        protected string? OpenSource { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // Runs after base setup, so subclass overrides can assign the protected fields before
            // any open.
            SetPaywallModalType();
            SetLearnMoreLink();
        }

        protected abstract void SetPaywallModalType();
        protected abstract void SetLearnMoreLink();

        protected virtual void TrackPanelShown()
        {
            MixPanelTrackingManager.TrackPaywallModalShown(PaywallModalType, OpenSource);
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            // Refreshed on every open, so CanUpgradePlan and CurrentPlanName reflect the team
            // selected at that moment rather than at Awake.
            CurrentEntitlements = CommercialManager.GetSelectedTeamEntitlementsOrDefault();
            CanUpgradePlan = CommercialManagerHelper.CanUpgradePlan(CurrentEntitlements);
            CurrentPlanName = CurrentEntitlements.PlanType.GetDescription();
            TrackPanelShown();
            // Raised after the fields are set, so listeners read the current plan values.
            RaiseOnValueChanged();
        }

        public void OpenFromSource(string source)
        {
            // Stored before opening, so it is already in place if the open leads to OnPanelOpen
            // and its tracking.
            OpenSource = source;
            OpenFloatingPanel();
        }

        public void OpenLearnMore()
        {
            Application.OpenURL(string.IsNullOrWhiteSpace(LearnMoreLink) ? DEFAULT_LEARN_MORE_LINK : LearnMoreLink);
            MixPanelTrackingManager.TrackPaywallModalUserAction("learn_more", PaywallModalType);
            CloseFloatingPanel();
        }

        public void OpenExploreBundles()
        {
            Application.OpenURL("https://www.jalvorix.com/products/bundles");
            MixPanelTrackingManager.TrackPaywallModalUserAction("explore_bundles", PaywallModalType);
            CloseFloatingPanel();
        }

        public void OpenComparePlans()
        {
            UiUtilities.OpenArticle(HelpArticles.PLANS_AND_PRICING);
            MixPanelTrackingManager.TrackPaywallModalUserAction("compare_plans", PaywallModalType);
            CloseFloatingPanel();
        }

        public void OpenBuyAddon()
        {
            UrlHyperlink.OpenSelectedTeamSettings();
            MixPanelTrackingManager.TrackPaywallModalUserAction("buy_addon", PaywallModalType);
            CloseFloatingPanel();
        }

        /// <summary>
        /// Uses the flag from the last OnPanelOpen: true sends the user to team settings and
        /// records "upgrade_plan"; false opens the plans article and records "custom_plan_contact".
        /// </summary>
        public void OpenUpgradePlanOrCustomPlanContact()
        {
            if (CanUpgradePlan)
            {
                UrlHyperlink.OpenSelectedTeamSettings();
            }
            else
            {
                UiUtilities.OpenArticle(HelpArticles.PLANS_AND_PRICING);
            }

            MixPanelTrackingManager.TrackPaywallModalUserAction(CanUpgradePlan ? "upgrade_plan" : "custom_plan_contact", PaywallModalType);
            CloseFloatingPanel();
        }
    }
}
