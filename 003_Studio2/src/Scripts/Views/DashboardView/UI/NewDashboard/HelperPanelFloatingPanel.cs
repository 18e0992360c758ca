/*
 * Hosts the dashboard help-and-support popup and passes its lifecycle on to a serialized list of
 * entries. Awake hands every entry the injected tracking, device and scene services plus
 * CloseFloatingPanel, so any entry can shut the popup after its action. OnPanelOpen lets each
 * entry refresh its bindings, then logs one Mixpanel open event. OnDestroy disposes each entry so
 * its device subscription is dropped.
 */
using System.Collections.Generic;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using StudioRuntimes.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class HelperPanelFloatingPanel : PopupFloatingPanelSerializedProperty
    {
        [SerializeField] private List<GenericHelpAndSupportEntry> helpAndSupportEntries = new List<GenericHelpAndSupportEntry>();

        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;

        [StudioInject(StudioInjectionKey.IJalvorixDeviceManager)]
        private readonly IJalvorixDeviceManager _jalvorixDeviceManager;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.DASHBOARD_HELPER_PANEL;

        protected override void Awake()
        {
            base.Awake();
            // Entries must be initialized here before any open or destroy, because their Dispose
            // and recording members dereference the device manager they receive.
            foreach (var entry in helpAndSupportEntries)
                entry.Initialize(_mixPanelTrackingManager, _jalvorixDeviceManager, _sceneManager, CloseFloatingPanel);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            foreach (var entry in helpAndSupportEntries)
                entry.Dispose();
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            
            foreach (var entry in helpAndSupportEntries)
                entry.OnPanelOpen();

            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.HELP_AND_SUPPORT_OPENED);
        }
    }
}
