/*
 * Fills the tracking-manager interface with members that have no effect, so code that reports
 * usage events can run with no analytics backend. There are no fields, and each method ignores its
 * arguments. The members that return Task hand back an already-finished task, so awaiting callers
 * resume at once. Because nothing is stored or sent, calls can come in any order, Initialize need
 * not come first, and repeated or null arguments are accepted without error.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using DeviceLibrary.Exceptions;
using DeviceLibrary.Models;
using Entities;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Helper.Enums;
using EntitiesExporters.Export;
using EntityTypes;
using EntityTypes.CommandApiTypes;
using EntityTypes.Enums;
using Jalvorix.Smartsuit.Studio;
using JalvorixSession;
using JalvorixSession.models;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Presets;
using StudioRuntimes.JalvorixDevices;
using static StudioUpdateManager;
using Studio.LiveStreamFrames.Structs;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.Elements;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views.DashboardView.UI;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;
using Assets.Studio2.Scripts.Views.UserRatingView;
using Version = System.Version;

namespace Assets.Studio2.Scripts.Managers.Dummy
{
    public class StudioMixPanelTrackingManagerDummy : IStudioMixPanelTrackingManager
    {
        public StudioMixPanelTrackingManagerDummy()
        {
        }

        /// <summary>
        /// Nothing is set up here, and no other member depends on this having run.
        /// </summary>
        public void Initialize(SystemInfo systemInfo)
        {
        }

        /// <summary>
        /// The key and value are dropped. No later event picks them up, and duplicate keys are
        /// harmless.
        /// </summary>
        public void AddPlatformProperty(string key, object value)
        {
        }

        public void TrackGenericEvent(GenericMixpanelEvents genericEvent)
        {
        }

        public void TrackLoginFailed(string resultMessage)
        {
        }

        public void TrackLoginClicked(string loginType)
        {
        }

        public void TrackSessionStart()
        {
        }

        public Task TrackUserLogOut()
        {
            // Task.FromResult(true) is a finished Task<bool>, returned as a plain Task. An await
            // completes synchronously and yields no value to the caller.
            return Task.FromResult(true);
        }

        public Task TrackSessionEnd()
        {
            // Same finished task as logout, so session-end code that waits on it does not block.
            return Task.FromResult(true);
        }

        public void TrackUserPlanEntitlementsLoaded(IPlanEntitlements entitlements)
        {
        }

        public void TrackCameraStateChange(string view)
        {
        }

        /// <summary>
        /// Both profile snapshots are ignored, so no difference between changed and original values
        /// is ever computed.
        /// </summary>
        public void TrackActorProfileUpdated(ActorProfileData changedValues,
            ActorProfileData originalValues,
            ActorProfilePanelMode panelMode)
        {
        }

        public void TrackCalibrationPerformed(bool calibrationSuccessful, CalibrationRequestArgs calibrationArgs,
            CoilProComponent coilProComponent)
        {
        }

        public void TrackActorCalibrated(NewtonComponent newtonComponent, CommandAPICalibrationInput input)
        {
        }

        public void TrackGraphPanelToggle(bool graphPanelOpen)
        {
        }

        public void TrackExportClips(MixpanelExportData exportData)
        {
        }

        public void TrackExportOptionsChanged(ExportOptions newOptions, ExportOptions prevOptions)
        {
        }

        public void TrackLiveStreamStart(MixpanelLivestreamingData data)
        {
        }

        public void TrackLiveStreamStop(LiveStreamingTarget target)
        {
        }

        public void TrackLiveStreamConnectionAdded(LiveStreamingTarget target)
        {
        }

        public void TrackLiveStreamConnectionDeleted(LiveStreamingTarget target)
        {
        }

        public void TrackRecordingStarted(int countdownLength)
        {
        }

        public void TrackRecordingStopped(IClipPlayer clipPlayer, bool customClipName,
            bool recordedInFolder)
        {
        }

        public void TrackClipRecorded(AnimationClip clip)
        {
        }

        public void TrackBoostModeToggled(bool isBoostModeOn)
        {
        }

        public void TrackLiveInputDeviceConnected(IJalvorixDevice device, ConnectionType connectionType)
        {
        }

        public void TrackLiveActionConnected(UILiveInput liveInput)
        {
        }

        public void TrackLiveInputDevicesPaired(List<BaseLiveInputComponent> liveInputsPaired)
        {
        }

        public void TrackAssetVisibilityChanged(EntityType entityType, EntityVisibilityState visibilityFrom,
            EntityVisibilityState visibilityTo)
        {
        }

        public void TrackMeshVisibilityChanged(EntityType entityType, MeshVisibilityState visibilityFrom,
            MeshVisibilityState visibilityTo)
        {
        }

        public void TrackBodyFilterToggled(ActorBodyFilters filterType, bool enabled,
            BaseLiveInputComponent device)
        {
        }

        public void TrackHandsFilterToggled(ActorHandsFilters filterType, bool enabled,
            BaseLiveInputComponent device)
        {
        }

        /// <summary>
        /// The nullable network configuration may be null, since none of the parameters is read.
        /// </summary>
        public void TrackWifiConnectAttempted(IJalvorixDevice device, bool autoConnect, NetworkConfiguration? networkConfig,
            bool customNetworkName,
            bool commandSuccess, bool wifiDeviceConnected)
        {
        }

        public void TrackHubFirmwareUpdateRequested(IJalvorixDevice device, bool isUpgrade)
        {
        }

        public void TrackSensorFirmwareUpdateRequested(IJalvorixDevice device, bool isUpgrade)
        {
        }

        public void TrackFirmwareUpdated(IJalvorixDevice device,
            bool hubFwUpdated, FirmwareVersion hubFwFrom, FirmwareVersion hubFwTo,
            bool sensorFwUpdated, FirmwareVersion sensorFwFrom, FirmwareVersion sensorFwTo)
        {
        }

        /// <summary>
        /// This overload and the next differ only in the modal type's parameter type. The caller's
        /// static argument type picks one, and both do nothing, so the choice has no effect.
        /// </summary>
        public void TrackPaywallModalShown(PaywallModalType modalType, string source)
        {
        }

        public void TrackPaywallModalShown(GenericPaywallTypes modalType, string source)
        {
        }

        public void TrackPaywallModalUserAction(string action, PaywallModalType modalType)
        {
        }

        public void TrackFaceCaptureTrialActivated(bool result, string errorMessage)
        {
        }

        public void TrackUpgradeButtonClicked(string sourcePanel)
        {
        }

        public void TrackDashboardProjectViewed(ProjectId projectId)
        {
        }

        public void TrackDashboardProjectCreated()
        {
        }

        public void TrackDashboardProjectDeleted()
        {
        }

        public void TrackDashboardSceneOpened(ProjectId projectId, SceneId sceneId, SceneOpenSources openedSource)
        {
        }

        public void TrackDashboardSceneCreated()
        {
        }

        public void TrackDashboardSceneDeleted()
        {
        }

        public void TrackDashboardHomePromoTileClicked(string eventName, string url)
        {
        }

        public void TrackDashboardTeamDropdownButtonClicked(string buttonClicked)
        {
        }

        public void TrackWhatsNewEntryClicked(string version, string url)
        {
        }

        /// <summary>
        /// Clip ranges are not checked, so an empty or reversed range passes through without
        /// complaint.
        /// </summary>
        public void TrackClipVisibleRangeChanged(Guid clipGuid, TimeRangeLong visibleArea)
        {
        }

        public void TrackClipLayerMoved(Guid clipGuid, TimeRangeLong newRange, TimeRangeLong oldRange)
        {
        }

        public void TrackClipLayerResized(Guid clipGuid, TimeRangeLong newRange, TimeRangeLong oldRange)
        {
        }

        public void TrackUserRatingSurvey(Dictionary<string, string> answers, UserRatingActions trigger)
        {
        }

        public void TrackCommandAPICalled(string functionCalled)
        {
        }

        public void TrackShortcutActionFired(string shortcutActionName)
        {
        }

        public void TrackOnboardingButtonClicked(string onboardingButton)
        {
        }

        public void TrackHeaderUserDropdownButtonClicked(string buttonClicked)
        {
        }

        public void TrackHeaderHelpSupportPanelButtonClicked(string buttonClicked)
        {
        }

        public void TrackHelpLinkClicked(HelpArticles helpArticle)
        {
        }

        public void TrackClipFolderDeleted(bool alsoDeleteContent)
        {
        }

        public void TrackClipFolderMoved(bool movedFromFolder, bool movedIntoFolder)
        {
        }

        public void TrackElevationTrackingSnapspacingToggled(bool enabled)
        {
        }

        public void TrackElevationTrackingSnapspacingValueChanged(float stepHeight)
        {
        }

        public void TrackRecordedClipRating(IClipPlayer clipPlayer, bool positiveRating)
        {
        }

        public void TrackCalibrationTutorialVideoPopupShown()
        {
        }

        public void TrackCalibrationTutorialVideoPopupClicked()
        {
        }

        public void TrackSampleSceneCopied(string sceneName)
        {
        }

        /// <summary>
        /// The exception and property bag are neither logged nor rethrown. Any error reported here
        /// disappears from this path.
        /// </summary>
        public void TrackNewErrorMessage(ErrorMessage errorMessage, Exception ex,
            Dictionary<string, object> props)
        {
        }

        public void TrackUSBCommandError(USBCommandException exception)
        {
        }

        /// <summary>
        /// Callers may leave out the link, which then defaults to null. Either way nothing is read.
        /// </summary>
        public void TrackErrorMessageButtonPressed(string errorCode, string buttonType,
            string errorUrl = null)
        {
        }

        public void TrackDeviceRenamed(IJalvorixDevice device)
        {
        }

        public void TrackSyncErrorOccurred(RmpAssetBase assetBase, Exception error)
        {
        }

        public void TrackLibraryTextSearchUsed(string query, int resultAmount, LibraryType libraryType)
        {
        }

        public void TrackLibrarySearchFilterToggled(bool toggledOn, string filterCategory, string filterName,
            LibraryType libraryType)
        {
        }

        public void TrackMotionLibraryPublisherPageViewed(string publisher)
        {
        }

        public void TrackMotionLibraryCategoryViewed(string category)
        {
        }

        public void TrackLibraryAssetViewed(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData, string assetType)
        {
        }
        public void TrackLibraryAssetDownloaded(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData)
        {
        }
        public void TrackCartItemAdded(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData)
        {
        }
        public void TrackCartItemRemoved(MotionLibraryAssetViewData.MolibAssetMetaData assetMetaData)
        {
        }
        /// <summary>
        /// Neither the item list nor the total price is checked, so an empty list or a zero or
        /// negative total is accepted.
        /// </summary>
        public void TrackCartItemsPurchased(List<MotionLibraryAssetViewData> purchasedItems, int totalPrice)
        {
        }

        public Task TrackLiveProductionMetric(string eventName, Dictionary<string, object> eventProperties)
        {
            // Returns the same kind of finished Task<bool> as the logout and session methods, even
            // when the property dictionary is null.
            return Task.FromResult(true);
        }

        public void TrackSyncTimeTaken(long timeTakenInMillis, string syncOperation, bool syncResult)
        {
        }

        /// <summary>
        /// The failure reason defaults to null, so a successful import can be reported without it.
        /// Size and polygon counts are not range-checked.
        /// </summary>
        public void TrackCharacterImportAttempted(int fileSizeMb, int filePolygonCount, string bonemapFormat, bool hasTexture,
            string failureReason = null)
        {
        }

        public void TrackRetargetedCharactedConfigured()
        {
        }

        public void TrackRetargetingOptionUpdated(RetargetingConfigurations retargetingConfiguration, bool enabled)
        {
        }

        /// <summary>
        /// One of three overloads that share a name and differ only in the value type: float,
        /// Vector3 or Enum. A call with an enum member binds to the Enum overload by boxing. A
        /// float binds here. All three do nothing.
        /// </summary>
        public void TrackRetargetingOptionConfigured(RetargetingConfigurations retargetingConfiguration, float value)
        {
        }

        public void TrackRetargetingOptionConfigured(RetargetingConfigurations retargetingConfiguration, Vector3 value)
        {
        }

        /// <summary>
        /// A boxed Enum parameter accepts a value of any enum type.
        /// </summary>
        public void TrackRetargetingOptionConfigured(RetargetingConfigurations retargetingConfiguration, Enum value)
        {
        }

        public void TrackActorCharacterRetargeted(Guid actorGuid, Guid characterGuid)
        {
        }

        public void TrackEntityTransformChanged(EntityType entityType,
            TransformType transformType)
        {
        }

        public void TrackPaginatedModalShown(FloatingPanelIdentity panel,
            PaginatedModalPage page)
        {
        }

        public void TrackPaginatedModalButtonClicked(FloatingPanelIdentity panel,
            PaginatedModalPage page)
        {
        }

        /// <summary>
        /// The page numbers are not compared with each other or with the target page, so a mismatch
        /// goes unnoticed.
        /// </summary>
        public void TrackPaginatedModalPageChanged(FloatingPanelIdentity panel,
            PaginatedModalPage toPage, int fromPageNumber, int toPageNumber)
        {
        }

        public void TrackCoilProUseCustomHeightToggled(bool useCustomHeight)
        {
        }

        public void TrackCoilProCustomHeightValueChanged(float customHeightValue)
        {
        }

        public void TrackCoilProCaptureSpaceVisibilityToggled(bool isVisible)
        {
        }

        public void TrackCoilProCeilingMountedToggled(bool isCeilingMounted)
        {
        }

        public void TrackCoilProResidualVolumeVisibilityChanged(bool isVisible)
        {
        }

        public void TrackSmartgloveInvalidPair(IJalvorixDevice leftSg, IJalvorixDevice rightSg)
        {
        }

        public void TrackFaceFilterToggled(ActorFaceFilters faceFilter, bool enabled,
            IInputDevice device)
        {
        }

        /// <summary>
        /// The before and after values are not compared, so a call that changes nothing is accepted
        /// like any other.
        /// </summary>
        public void TrackFaceModifierValueChanged(ActorFaceModifiers faceModifier, float valueFrom,
            float valueTo, IInputDevice device)
        {
        }

        public void TrackAllFaceFilterValuesReset(IInputDevice device)
        {
        }

        public void TrackFaceFilterValuesReset(ActorFaceFilters faceFiltersReset, IInputDevice device)
        {
        }

        /// <summary>
        /// The new setting arrives as a string and is not parsed or validated against the setting
        /// it names.
        /// </summary>
        public void TrackSettingChanged(StudioSettingsEnum setting, string newSettingsValue)
        {
        }

        public void TrackMocopiPortChanged(UpdateType changeType)
        {
        }

        public void TrackGenericPopupShown(GenericPopups popup)
        {
        }

        public void TrackGenericPopupButtonClicked(GenericPopups popup)
        {
        }

        public void TrackPresetAdded(StudioPresetType type)
        {
        }

        public void TrackPresetEdited(StudioPresetType type)
        {
        }

        public void TrackPresetDeleted(StudioPresetType type)
        {
        }

        public void TrackPresetApplied(IStudioPreset preset)
        {
        }

        /// <summary>
        /// Version here is System.Version, through the alias among the using directives. The new
        /// and current versions are not compared, and neither is the success flag read.
        /// </summary>
        public void TrackStudioUpdateAttempt(IVersionInfo newVersionInfo, Version currentVersion,
            bool succeeded, UpdateSource source)
        {
        }

        public void TrackStudioUpdateAttemptCancelled(IVersionInfo newVersionInfo, Version currentVersion,
            UpdateSource source)
        {
        }

        public void TrackStudioUpdateSkipped(IVersionInfo newVersionInfo, Version currentVersion,
            UpdateSource source)
        {
        }

        public void TrackDashboardViewLayoutChanged(DashboardPanelsEnum panel, ViewLayoutType viewLayoutType)
        {
        }

        /// <summary>
        /// Layout and sorting changes leave no trace, so dashboard state is unaffected by these
        /// calls.
        /// </summary>
        public void TrackDashboardSortingChanged(DashboardPanelsEnum panel, SortingOption sorting)
        {
        }
    }
}
