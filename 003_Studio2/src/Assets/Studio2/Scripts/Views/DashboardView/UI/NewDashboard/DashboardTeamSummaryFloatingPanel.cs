/*
 * Drives the team drop-down panel, showing the selected team's name and plan, entitlement lines
 * with success or error icons, and whether the plan renews or when it expires. Values come from
 * the injected team API and commercial manager. Awake subscribes to team and entitlement changes
 * and fills the fields once from the current entitlements, and each later change rewrites them and
 * raises OnValueChanged for bound UI. Opening the panel resets it to the main sub-panel and
 * records an analytics event, while the button actions record their own event, open a web page and
 * close the panel.
 */
using Entities.Extensions;
using Entities.Helper;
using Entities.Persistence.Notifications;
using JalvorixSession.models;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using System;
using UnityEngine;
using UnityEngine.UI;
using Studio2.Scripts.Utilities;
using StudioRuntimes.Utilities;
using System.Globalization;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class DashboardTeamSummaryFloatingPanel : PopupFloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.DASHBOARD_MENU_LIST_PANEL;

        private UserPanelSubPanelsEnum _activePanelEnum;

        /// <summary>
        /// Filled by key; Awake reads the team API and commercial manager directly, so they must be
        /// set before it runs.
        /// </summary>
        [StudioInject(StudioInjectionKey.TeamAPI)]
        private readonly ITeamAPI _teamAPI;
        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly ICommercialManager _commercialManager;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        
        public string TeamName { get; private set; }
        public string TeamPlan { get; private set; }
        public string LivestreamingText { get; private set; }
        public string CreatorSeatsUsedText { get; private set; }
        public string OfflineLicenseText { get; private set; }
        public string FaceCaptureAccessText { get; private set; }
        public string CloudHostingText { get; private set; }
        public string PlanExpirationText { get; private set; }
        public bool AreTeamsAvailableForSelection { get; private set; }
        public bool ShowUpsellInfo { get; private set; }
        /// <summary>
        /// Exposes the sub-panel enum as its integer value.
        /// </summary>
        public int ActivePanelIntValue => (int)_activePanelEnum;
        public Color PlanExpirationTextColor { get; private set; }
        public Sprite LivestreamingIcon { get; private set; }
        public Sprite CreatorSeatsUsedIcon { get; private set; }
        public Sprite OfflineLicenseIcon { get; private set; }
        public Sprite FaceCaptureIcon { get; private set; }
        public Sprite CloudHostingIcon { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            _teamAPI.onTeamChanged += TeamAPI_onTeamChanged;
            _commercialManager.onSelectedTeamEntitlementsChanged += CommercialManager_onSelectedTeamEntitlementsChanged;
            
            SetCommercialManagerValues(_commercialManager.GetSelectedTeamEntitlementsOrDefault());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _teamAPI.onTeamChanged -= TeamAPI_onTeamChanged;
            _commercialManager.onSelectedTeamEntitlementsChanged -= CommercialManager_onSelectedTeamEntitlementsChanged;
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();

            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.TEAM_DROPDOWN_OPENED);

            // Every open starts on the main sub-panel, whatever was shown last time.
            _activePanelEnum = UserPanelSubPanelsEnum.MAIN_PANEL;

            RaiseOnValueChanged();
        }

        private void TeamAPI_onTeamChanged(object sender, TeamChangedEventArgs args)
        {
            // Closes the panel if the team switches while it is visible.
            if (IsVisible)
            {
                CloseFloatingPanel();
            }

            // Team selection is offered only when the user belongs to more than one team.
            AreTeamsAvailableForSelection = _teamAPI.rootData.teams.Count > 1;
            TeamName = args.Team.name;

            RaiseOnValueChanged();
        }

        private void CommercialManager_onSelectedTeamEntitlementsChanged(object sender, IPlanEntitlements e)
        {
            SetCommercialManagerValues(e);
        }

        /// <summary>
        /// Recomputes every entitlement line from one entitlements object and notifies once at the
        /// end.
        /// </summary>
        private void SetCommercialManagerValues(IPlanEntitlements entitlements)
        {
            TeamPlan = entitlements.PlanType.GetDescription();
            ShowUpsellInfo = entitlements.PlanType == Jalvorix.Smartsuit.Studio.RmpPlanType.FREE;
            PlanExpirationText = GetPlanExpirationText(entitlements);
            PlanExpirationTextColor = UiUtilities.GetPlanExpirationColor(entitlements);

            // Zero when no team is selected.
            int paidSeatsUsed = _teamAPI.selectedTeamId != null ? _teamAPI.GetTeam(_teamAPI.selectedTeamId).PaidMembersCount : 0;

            // Example: 3 paid seats with a limit of 5 reads "3 of 5 Creator seats used" with the
            // success icon; at 5 of 5 the icon turns to error because 5 < 5 is false; with no
            // limit the "of" part is dropped and the icon is always success.
            CreatorSeatsUsedText = CommercialManagerHelper.HasNoCreatorSeatsLimit(entitlements) ?
                $"{paidSeatsUsed} Creator seats used" :
                $"{paidSeatsUsed} of {entitlements.CreatorSeatsLimit} Creator seats used";
            CreatorSeatsUsedIcon = GetEntitlementIcon(CommercialManagerHelper.HasNoCreatorSeatsLimit(entitlements) || paidSeatsUsed < entitlements.CreatorSeatsLimit);

            OfflineLicenseText = $"{entitlements.OfflineDuration.ToReadableFormat()} offline license";
            // A zero offline duration shows the error icon.
            OfflineLicenseIcon = GetEntitlementIcon(entitlements.OfflineDuration > TimeSpan.FromDays(0));

            LivestreamingText = entitlements.AccessLiveStreaming ? "Livestreaming available" : "Livestreaming not available";
            LivestreamingIcon = GetEntitlementIcon(entitlements.AccessLiveStreaming);
            FaceCaptureAccessText = entitlements.AccessFaceCapture ? "Face Capture available" : "Face Capture not available";
            FaceCaptureIcon = GetEntitlementIcon(entitlements.AccessFaceCapture);
            CloudHostingText = entitlements.DisableSyncing ? "Cloud hosting disabled" : "Cloud hosting enabled";
            // Inverted, because disabled syncing means the feature is unavailable and gets the
            // error icon.
            CloudHostingIcon = GetEntitlementIcon(!entitlements.DisableSyncing);
            
            RaiseOnValueChanged();
        }
        
        /// <summary>
        /// Three cases: a plan that is not expiring reads as auto-renewing, a negative day count
        /// reads "Expires today", and otherwise the expiry date is printed in the invariant culture
        /// as full month name, day and four-digit year, so it does not depend on the system locale.
        /// </summary>
        public string GetPlanExpirationText(IPlanEntitlements entitlements)
        {
            if (!CommercialManagerHelper.IsPlanExpiring(entitlements, out DateTimeOffset expirationDate))
            {
                return "Auto-renewal on";
            }
            
            int subscriptionDaysUntilExpiration = CommercialManagerHelper.GetPlanExpiringInDays(entitlements);

            if (subscriptionDaysUntilExpiration < 0)
            {
                return "Expires today";
            }

            return $"Expires {expirationDate.ToString("MMMM d, yyyy", CultureInfo.InvariantCulture)}";
        }

        private Sprite GetEntitlementIcon(bool isAvailable) => 
            isAvailable ? 
                StudioIconManager.Config.statusIcons[NotificationType.Success] :
                StudioIconManager.Config.statusIcons[NotificationType.Error];

        /// <summary>
        /// Team settings, add member and upgrade all open the same team settings page and differ
        /// only in the tracked label.
        /// </summary>
        public void OpenTeamSettings()
        {
            _mixPanelTrackingManager.TrackDashboardTeamDropdownButtonClicked("team_settings");
            
            Application.OpenURL(StudioRuntimeUnity.GetCurrentTeamSettingsUrl());
            CloseFloatingPanel();
        }

        public void AddTeamMember()
        {
            _mixPanelTrackingManager.TrackDashboardTeamDropdownButtonClicked("add_team_member");

            Application.OpenURL(StudioRuntimeUnity.GetCurrentTeamSettingsUrl());
            CloseFloatingPanel();
        }
        
        /// <summary>
        /// Opens a fixed page and, unlike the other buttons, records no tracking event.
        /// </summary>
        public void OpenLearnMore()
        {
            Application.OpenURL("https://learn-more.example/plans");
            CloseFloatingPanel();
        }

        public void UpgradeStudioPlan()
        {
            _mixPanelTrackingManager.TrackDashboardTeamDropdownButtonClicked("upgrade_plan");
            // Also records an upgrade click tagged with this object's name.
            _mixPanelTrackingManager.TrackUpgradeButtonClicked(gameObject.name);

            Application.OpenURL(StudioRuntimeUnity.GetCurrentTeamSettingsUrl());
            CloseFloatingPanel();
        }

        /// <summary>
        /// Switches the visible sub-panel and notifies bound UI.
        /// </summary>
        public void SetSubPanelEnum(UserPanelSubPanelsEnum val)
        {
            _activePanelEnum = val;
            
            RaiseOnValueChanged();
        }
    }
}
