/*
 * Builds the state of an outage banner and an access block from three sources: the incident
 * manager's active status event, login and logout, and dashboard data loading. Each source stores
 * its piece and calls UpdateValues or RaiseOnValueChanged so bound views refresh. The user can
 * hide the banner, but a different event brings it back. Blocking cannot be hidden: it depends
 * only on the signed-in user and the event.
 */
using Assets.Studio2.Scripts.Managers;
using JalvorixSession.models;
using GarmeDor.models;
using GarmeDorUtil.Extensions;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.Login;
using StudioRuntimes.Managers;
using System;
using Entities.Abstractions.Helper;
using Serilog;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;

namespace Studio2.Scripts.Views.SceneView.UI.DowntimeHandlingUI
{
    public class DowntimeHandlingUiManager : SerializedPropertyBase
    {
        /// <summary>
        /// Null when there is no event. Its id decides whether an earlier dismissal still applies.
        /// </summary>
        private IStatusEvent _activeStatus;
        /// <summary>
        /// Set by CloseAnnouncement and cleared in SetActiveStatusEvent whenever the event id
        /// changes.
        /// </summary>
        private bool _closedByUser;

        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;
        [StudioInject(StudioInjectionKey.IIncidentManager)]
        private readonly IIncidentManager _incidentManager;
        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;

        private Serilog.ILogger _logger;

        protected override void Awake()
        {
            base.Awake();

            _logger = Entities.Abstractions.Helper.Logger.GetLogger<DowntimeHandlingUiManager>().WithUnityContext(this);

            _loginAPI.onUserLoginSuccess += LoginAPI_onUserLoginSuccess;
            _loginAPI.onUserLogout += LoginAPI_onUserLogout;

            _dashboardAPI.onDashboardDataLoaded += DashboardAPI_onDashboardDataLoaded;
            _incidentManager.onActiveStatusEventUpdated += IncidentManager_onActiveStatusEventUpdated;

            // Runs after the subscription above. This way an event that arrives later is not
            // missed, and the current one is applied at once.
            SetActiveStatusEvent(_incidentManager.ActiveStatusEvent); // in case the event was aggregated before this class can be instantiated
        }

        private void OnDestroy()
        {
            _loginAPI.onUserLoginSuccess -= LoginAPI_onUserLoginSuccess;
            _loginAPI.onUserLogout -= LoginAPI_onUserLogout;

            _dashboardAPI.onDashboardDataLoaded -= DashboardAPI_onDashboardDataLoaded;
            _incidentManager.onActiveStatusEventUpdated -= IncidentManager_onActiveStatusEventUpdated;
        }

        private void LoginAPI_onUserLoginSuccess(object sender, StudioUser e)
        {
            // Both login success and logout turn sign-out off. Only a dashboard data load turns it
            // back on.
            SignOutEnabled = false;
            UpdateValues();
        }

        private void LoginAPI_onUserLogout(object sender, StudioUser e)
        {
            SignOutEnabled = false;
            UpdateValues();
        }

        private void DashboardAPI_onDashboardDataLoaded(object sender, EventArgs e)
        {
            SignOutEnabled = true;
            UpdateValues();
        }

        private void IncidentManager_onActiveStatusEventUpdated(object sender, IStatusEvent statusEvent)
        {
            SetActiveStatusEvent(statusEvent);
        }

        private void SetActiveStatusEvent(IStatusEvent statusEvent)
        {
            // A repeat of the same id keeps the dismissal. Moving from event A to B, from null to
            // A, or from A to null resets it, because ?.id gives null for a missing event. Two
            // nulls count as equal.
            if (_activeStatus?.id != statusEvent?.id)
                _closedByUser = false;

            _activeStatus = statusEvent;
            UpdateValues();
        }

        private void UpdateValues()
        {
            // Access is blocked only when a user is signed in, their email lacks the fixed domain
            // suffix, and the event says it blocks access. A null event gives null, and == true
            // turns that into false.
            BlockAccess = _loginAPI.user != null && !_loginAPI.user.email.EndsWith("@company.example") && _activeStatus?.BlocksApplicationAccess() == true;
            RaiseOnValueChanged();
        }

        public bool BlockAccess { get; private set; }
        public bool SignOutEnabled { get; private set; }
        /// <summary>
        /// The banner needs an event and must not have been dismissed for that event.
        /// </summary>
        public bool ShowBanner => _closedByUser == false && _activeStatus != null;
        public string StatusTitle => _activeStatus?.title;
        public string StatusMessage => _activeStatus?.GetStatusMessage();
        public Color StatusColor => GetStatusColor();

        private Color GetStatusColor()
        {
            // A null event, or a severity not listed below, falls through to the info colour after
            // the switch.
            switch (_activeStatus?.StatusSeverity())
            {
                case RmpIncidentSeverity.info:
                case RmpIncidentSeverity.maintenance:
                    return StudioColorManager.GetColor(UIColorTags.SignalInfoBg);
                case RmpIncidentSeverity.notice:
                case RmpIncidentSeverity.minor:
                    return StudioColorManager.GetColor(UIColorTags.SignalWarningBg);
                case RmpIncidentSeverity.major:
                case RmpIncidentSeverity.critical:
                    return StudioColorManager.GetColor(UIColorTags.SignalErrorBg);
            }

            return StudioColorManager.GetColor(UIColorTags.SignalInfoBg);
        }

        public void CloseAnnouncement()
        {
            // Only hides the banner. BlockAccess is not recomputed or changed.
            _closedByUser = true;
            RaiseOnValueChanged();
        }

        public void SignOut()
        {
            // No local state changes here. Fields change only when the login events come back.
            _loginAPI.SignOut();
        }
    }
}
