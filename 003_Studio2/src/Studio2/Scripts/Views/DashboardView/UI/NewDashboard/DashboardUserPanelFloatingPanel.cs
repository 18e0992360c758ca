/*
 * Backs the dashboard user popup. Read-only properties expose the selected team, the logged-in
 * user and an avatar to UI bindings. The account, team settings and sign-out button methods each
 * log a Mixpanel click, act, then close the popup. It also tracks which sub-panel is shown, resets
 * it to the main panel on every open, and closes itself when the team list reports a selected
 * entry.
 */
using Entities.Extensions;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class DashboardUserPanelFloatingPanel : Jalvorix.Smartsuit.Studio.PopupFloatingPanelSerializedProperty
    {
        /// <summary>
        /// Sub-panel currently shown; changed through SetSubPanelEnum and reset in OnPanelOpen.
        /// </summary>
        private UserPanelSubPanelsEnum _activePanelEnum;

        public override Jalvorix.Smartsuit.Studio.FloatingPanelIdentity Identity => Jalvorix.Smartsuit.Studio.FloatingPanelIdentity.DASHBOARD_USER_PANEL;

        [SerializeField]
        private TeamEntriesManager teamEntriesManager;

        [global::Studio2.Scripts.DependencyInjection.StudioInject(global::Studio2.Scripts.DependencyInjection.StudioInjectionKey.TeamAPI)]
        private readonly StudioRuntimes.FileAPI.Team.ITeamAPI _teamAPI;

        [global::Studio2.Scripts.DependencyInjection.StudioInject(global::Studio2.Scripts.DependencyInjection.StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly global::Studio2.Scripts.Managers.IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        [global::Studio2.Scripts.DependencyInjection.StudioInject(global::Studio2.Scripts.DependencyInjection.StudioInjectionKey.ILoginAPI)]
        private readonly StudioRuntimes.Login.ILoginAPI _loginAPI;

        protected override void Awake()
        {
            base.Awake();
            // Subscribed here and removed in OnDestroy, so a team pick closes the popup for the
            // whole lifetime of this panel.
            teamEntriesManager.onEntrySelected += TeamEntriesManager_onEntrySelected;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            teamEntriesManager.onEntrySelected -= TeamEntriesManager_onEntrySelected;
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            _activePanelEnum = UserPanelSubPanelsEnum.MAIN_PANEL;
        }

        private void TeamEntriesManager_onEntrySelected(object sender, GenericTeamEntry e)
        {
            CloseFloatingPanel();
        }

        /// <summary>
        /// These properties return null instead of throwing when no team is selected, the team has
        /// no license, or no user is logged in.
        /// </summary>
        public string TeamName => StudioUIManager.config.selectedTeam.Value?.name;
        public string TeamPlan => StudioUIManager.config.selectedTeam.Value?.TeamLicense?.Plan.GetDescription();
        public string TeamUserRole => _loginAPI.user?.role.ToString();
        public string UserName => _loginAPI.user?.displayName;
        public string UserEmail => _loginAPI.user?.email;

        /// <summary>
        /// True only with two or more teams; with a single team there is nothing to switch to.
        /// </summary>
        public bool AreTeamsAvailableForSelection => _teamAPI.rootData.teams.Count > 1;

        /// <summary>
        /// The enum as an integer, so bindings can pick the sub-panel by index.
        /// </summary>
        public int ActivePanelIntValue => (int)_activePanelEnum;
        public Texture2D UserAvatar => StudioUIManager.GetLoggedInUserAvatar();


        #region Buttons

        public void OpenAccountSettings()
        {
            _mixPanelTrackingManager.TrackHeaderUserDropdownButtonClicked("account_settings");
            Application.OpenURL(StudioRuntimeUnity.jalvorixUrls.GetJalvorixSettingsUrl());
            CloseFloatingPanel();
        }

        public void OpenTeamSettings()
        {
            _mixPanelTrackingManager.TrackHeaderUserDropdownButtonClicked("team_settings");
            Application.OpenURL(StudioRuntimeUnity.GetCurrentTeamSettingsUrl());
            CloseFloatingPanel();
        }

        public void SignOut()
        {
            _mixPanelTrackingManager.TrackHeaderUserDropdownButtonClicked("sign_out");
            _loginAPI.SignOut();
            CloseFloatingPanel();
        }

        #endregion

        public void SetSubPanelEnum(UserPanelSubPanelsEnum val)
        {
            // The raise is what makes bindings on ActivePanelIntValue redraw; the reset in
            // OnPanelOpen does not raise one itself.
            _activePanelEnum = val;
            RaiseOnValueChanged();
        }

    }
}
