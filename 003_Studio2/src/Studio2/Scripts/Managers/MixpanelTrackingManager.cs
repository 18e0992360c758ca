/*
 * Declares the contract for reporting usage and error events to an analytics tracker, plus small
 * data types that some of its calls take. Callers pass plain values, before/after pairs or domain
 * objects, and the implementer turns them into events. Three members return Task so callers can
 * await them, and the rest return void. MixpanelExportData and MixpanelLivestreamingData bundle
 * the arguments of the export and livestream-start calls. ViewLayoutType is the layout argument of
 * the dashboard layout call, and StudioUIEnvironment is a flags enum whose values nest inside one
 * another.
 */
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.UIComponents.Elements;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Assets.Studio2.Scripts.Views.SceneView.UI.StudioSettings;
using DeviceLibrary.Models;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes;
using StudioRuntimes.JalvorixDevices;
using Studio2.Scripts.UI.Elements;
using Studio2.Scripts.UI.MessageBox;
using System;
using static StudioUpdateManager;
using System.Collections.Generic;
using JalvorixSession.models;
using Entities.Components;
using static JalvorixSession.models.MotionLibraryAssetViewData;
using EntityTypes;
using StudioRuntimes.Presets;
using Uuid = System.Guid;

namespace Studio2.Scripts.Managers {
    /// <summary>
    /// Members are grouped by feature area. Most are void calls, so a caller gets no signal back
    /// about whether an event was sent.
    /// </summary>
    public interface IStudioMixPanelTrackingManager {

        /// <summary>
        /// Initialize takes the system description. AddPlatformProperty's value is typed object, so
        /// any value, boxed if it is a value type, can be attached under a string key.
        /// </summary>
        public void Initialize(SystemInfo operatingSystem);
        public void AddPlatformProperty(string key, object value);

        /// <summary>
        /// Generic events are chosen from the GenericMixpanelEvents enum instead of being passed as
        /// free strings.
        /// </summary>
        public void TrackGenericEvent(GenericMixpanelEvents genericEvent);
        public void TrackLoginFailed(string resultMessage);
        public void TrackLoginClicked(string loginType);

        /// <summary>
        /// Session start is synchronous, but log-out and session end return Task, so a caller can
        /// wait for them to finish.
        /// </summary>
        public void TrackSessionStart();
        public System.Threading.Tasks.Task TrackUserLogOut();
        public System.Threading.Tasks.Task TrackSessionEnd();
        public void TrackUserPlanEntitlementsLoaded(StudioRuntimes.FileAPI.Team.IPlanEntitlements entitlements);

        public void TrackCameraStateChange(string view);
        /// <summary>
        /// Passes both the changed and the original profile values, which gives the implementer a
        /// before/after pair, plus the panel mode the change came from.
        /// </summary>
        public void TrackActorProfileUpdated(ActorProfileData changedValues, ActorProfileData originalValues, ActorProfilePanelMode panelMode);

        /// <summary>
        /// Calibration is reported in two ways: a result flag with the request arguments and a live
        /// input component, and a per-actor call with the command API input.
        /// </summary>
        public void TrackCalibrationPerformed(bool calibrationSuccessful, CalibrationRequestArgs calibrationArgs, Entities.Components.LiveInput.CoilProComponent coilProComponent);
        public void TrackActorCalibrated(NewtonComponent newtonComponent, EntityTypes.CommandApiTypes.CommandAPICalibrationInput input);

        public void TrackGraphPanelToggle(bool graphPanelOpen);

        /// <summary>
        /// Export data arrives bundled in MixpanelExportData. The option-change call passes new
        /// options first and previous options second, so swapping the arguments would invert the
        /// reported change.
        /// </summary>
        public void TrackExportClips(MixpanelExportData data);
        public void TrackExportOptionsChanged(EntitiesExporters.Export.ExportOptions newOptions, EntitiesExporters.Export.ExportOptions prevOptions);

        /// <summary>
        /// Livestream start takes the bundled struct, while stop and the connection add and delete
        /// calls take only the target.
        /// </summary>
        public void TrackLiveStreamStart(MixpanelLivestreamingData data);
        public void TrackLiveStreamStop(Studio.LiveStreamFrames.Structs.LiveStreamingTarget target);
        public void TrackLiveStreamConnectionAdded(Studio.LiveStreamFrames.Structs.LiveStreamingTarget target);
        public void TrackLiveStreamConnectionDeleted(Studio.LiveStreamFrames.Structs.LiveStreamingTarget target);

        /// <summary>
        /// Recording start reports the countdown length as an int. Recording stop reports the clip
        /// player and two flags about the clip's naming and folder placement.
        /// </summary>
        public void TrackRecordingStarted(int countdownLength);
        public void TrackRecordingStopped(Entities.Animation.ClipPlayer.IClipPlayer clipPlayer, bool customClipName, bool recordedInFolder);
        public void TrackClipRecorded(Entities.Animation.AnimationClip clip);
        public void TrackBoostModeToggled(bool isBoostModeOn);

        public void TrackLiveInputDeviceConnected(IJalvorixDevice device, ConnectionType connectionType);
        public void TrackLiveActionConnected(UILiveInput uiLiveInput);
        public void TrackLiveInputDevicesPaired(List<Entities.Components.LiveInput.BaseLiveInputComponent> liveInputsPaired);

        /// <summary>
        /// Visibility changes pass the from state and then the to state, for both entity and mesh
        /// visibility.
        /// </summary>
        public void TrackAssetVisibilityChanged(EntityTypes.Enums.EntityType entityType, Entities.Helper.Enums.EntityVisibilityState visibilityFrom, Entities.Helper.Enums.EntityVisibilityState visibilityTo);
        public void TrackMeshVisibilityChanged(EntityTypes.Enums.EntityType entityType, Entities.Helper.Enums.MeshVisibilityState visibilityFrom, Entities.Helper.Enums.MeshVisibilityState visibilityTo);
        /// <summary>
        /// Body and hands filter toggles pass the filter, its new state and the device. Elevation
        /// snap spacing has separate calls for the toggle and for the float value.
        /// </summary>
        public void TrackBodyFilterToggled(ActorBodyFilters filterType, bool enabled, Entities.Components.LiveInput.BaseLiveInputComponent device);
        public void TrackHandsFilterToggled(ActorHandsFilters filterType, bool enabled, Entities.Components.LiveInput.BaseLiveInputComponent device);
        public void TrackElevationTrackingSnapspacingToggled(bool enabled);
        public void TrackElevationTrackingSnapspacingValueChanged(float stepHeight);

        /// <summary>
        /// networkConfig is nullable, so a connect attempt can be reported without a configuration.
        /// The remaining flags cover the network name choice and the connection results.
        /// </summary>
        public void TrackWifiConnectAttempted(IJalvorixDevice device, bool autoConnect, NetworkConfiguration? networkConfig, bool customNetworkName, bool connectedToNetwork, bool connectedToComputer);
        public void TrackHubFirmwareUpdateRequested(IJalvorixDevice device, bool isUpgrade);
        public void TrackSensorFirmwareUpdateRequested(IJalvorixDevice device, bool isUpgrade);
        /// <summary>
        /// One call covers both firmware parts. Each part has an updated flag with from and to
        /// versions, and the versions must be passed even when that flag is false.
        /// </summary>
        public void TrackFirmwareUpdated(IJalvorixDevice device, bool hubFwUpdated, FirmwareVersion hubFwFrom, FirmwareVersion hubFwTo, bool sensorFwUpdated, FirmwareVersion sensorFwFrom, FirmwareVersion sensorFwTo);

        /// <summary>
        /// There are two overloads, one per modal enum type, so the enum type passed picks the
        /// overload. The user-action call accepts only PaywallModalType.
        /// </summary>
        public void TrackPaywallModalShown(PaywallModalType modalType, string source);
        public void TrackPaywallModalShown(GenericPaywallTypes modalType, string source);
        public void TrackPaywallModalUserAction(string action, PaywallModalType modalType);
        public void TrackFaceCaptureTrialActivated(bool result, string errorMessage);
        public void TrackUpgradeButtonClicked(string sourcePanel);

        /// <summary>
        /// Project and scene views carry their ids, and scene opens also carry the source. The
        /// create and delete calls take no arguments.
        /// </summary>
        public void TrackDashboardProjectViewed(ProjectId projectId);
        public void TrackDashboardProjectCreated();
        public void TrackDashboardProjectDeleted();

        public void TrackDashboardSceneOpened(ProjectId projectId, SceneId sceneId, SceneOpenSources openedSource);
        public void TrackDashboardSceneCreated();
        public void TrackDashboardSceneDeleted();

        public void TrackDashboardHomePromoTileClicked(string promoName, string url);

        public void TrackDashboardTeamDropdownButtonClicked(string buttonClicked);

        /// <summary>
        /// Layout and sorting changes are reported per dashboard panel. The layout values come from
        /// ViewLayoutType below.
        /// </summary>
        public void TrackDashboardViewLayoutChanged(DashboardPanelsEnum panel, ViewLayoutType viewLayoutType);
        public void TrackDashboardSortingChanged(DashboardPanelsEnum panel, Studio2.Scripts.Views.DashboardView.UI.SortingOption sorting);

        public void TrackWhatsNewEntryClicked(string version, string url);

        /// <summary>
        /// Clips are identified by Uuid, an alias for System.Guid. Moves and resizes pass the new
        /// range and then the old one, which is the reverse of the from/to order used by the
        /// visibility calls.
        /// </summary>
        public void TrackClipVisibleRangeChanged(Uuid clipGuid, Entities.Helper.TimeRangeLong visibleArea);
        public void TrackClipLayerMoved(Uuid clipGuid, Entities.Helper.TimeRangeLong newRange, Entities.Helper.TimeRangeLong oldRange);
        public void TrackClipLayerResized(Uuid clipGuid, Entities.Helper.TimeRangeLong newRange, Entities.Helper.TimeRangeLong oldRange);

        /// <summary>
        /// Survey answers arrive as a string-to-string dictionary, together with the action that
        /// triggered the survey.
        /// </summary>
        public void TrackUserRatingSurvey(Dictionary<string, string> answers, Assets.Studio2.Scripts.Views.UserRatingView.UserRatingActions trigger);

        public void TrackCommandAPICalled(string functionCalled);

        public void TrackShortcutActionFired(string shortcutActionName);

        public void TrackOnboardingButtonClicked(string onboardingButton);

        public void TrackHeaderUserDropdownButtonClicked(string buttonClicked);

        public void TrackHeaderHelpSupportPanelButtonClicked(string buttonClicked);
        public void TrackHelpLinkClicked(HelpArticles helpArticle);

        public void TrackClipFolderDeleted(bool alsoDeleteContent);
        public void TrackClipFolderMoved(bool movedFromFolder, bool movedIntoFolder);
        public void TrackRecordedClipRating(Entities.Animation.ClipPlayer.IClipPlayer clipPlayer, bool positiveRating);

        public void TrackSampleSceneCopied(string sceneName);

        /// <summary>
        /// props defaults to null, so callers with no extra properties can omit it. The exception
        /// is passed alongside the displayed error message.
        /// </summary>
        public void TrackNewErrorMessage(ErrorMessage errorMessage, Exception ex, Dictionary<string, object> props = null);
        public void TrackUSBCommandError(DeviceLibrary.Exceptions.USBCommandException exception);
        /// <summary>
        /// errorUrl is optional and defaults to null.
        /// </summary>
        public void TrackErrorMessageButtonPressed(string errorCode, string buttonType, string errorUrl = null);

        public void TrackDeviceRenamed(IJalvorixDevice device);

        /// <summary>
        /// Sync failures pass the asset and its exception. Sync timing passes the elapsed time as a
        /// long, an operation label and a success flag.
        /// </summary>
        public void TrackSyncErrorOccurred(RmpAssetBase assetBase, Exception error);
        public void TrackSyncTimeTaken(long timeTakenInMillis, string syncOperation, bool syncResult);

        /// <summary>
        /// File size and polygon count are ints, so callers must round them. failureReason can be
        /// omitted, and it then arrives as null.
        /// </summary>
        public void TrackCharacterImportAttempted(int fileSizeMb, int filePolygonCount, string bonemapFormat, bool hasTexture, string failureReason = null);

        /// <summary>
        /// Retargeting options report switches with a bool. Configured values go through three
        /// overloads: float, System.Numerics.Vector3 or Enum. Any enum argument converts to Enum by
        /// boxing, so one overload fits every enum type.
        /// </summary>
        public void TrackRetargetingOptionUpdated(RetargetingConfigurations retargetingConfiguration, bool enabled);
        public void TrackRetargetingOptionConfigured(RetargetingConfigurations retargetingConfiguration, float value);
        public void TrackRetargetingOptionConfigured(RetargetingConfigurations retargetingConfiguration, System.Numerics.Vector3 value);
        public void TrackRetargetingOptionConfigured(RetargetingConfigurations retargetingConfiguration, Enum value);

        /// <summary>
        /// Uses Guid directly, which is the same type as the Uuid alias used by the clip calls.
        /// </summary>
        public void TrackActorCharacterRetargeted(Guid actorGuid, Guid characterGuid);

        public void TrackEntityTransformChanged(EntityTypes.Enums.EntityType entityType, EntityTypes.Enums.TransformType transformType);

        /// <summary>
        /// A page change passes the target page object plus the from and to page numbers as ints.
        /// </summary>
        public void TrackPaginatedModalShown(FloatingPanelIdentity panel, PaginatedModalPage page);
        public void TrackPaginatedModalButtonClicked(FloatingPanelIdentity panel, PaginatedModalPage page);
        public void TrackPaginatedModalPageChanged(FloatingPanelIdentity panel, PaginatedModalPage toPage, int fromPageNumber, int toPageNumber);

        /// <summary>
        /// Custom height is split into a toggle call and a separate value call that takes a float.
        /// </summary>
        public void TrackCoilProUseCustomHeightToggled(bool useCustomHeight);
        public void TrackCoilProCustomHeightValueChanged(float customHeightValueCm);
        public void TrackCoilProCaptureSpaceVisibilityToggled(bool isVisible);
        public void TrackCoilProCeilingMountedToggled(bool isCeilingMounted);
        public void TrackCoilProResidualVolumeVisibilityChanged(bool isVisible);

        /// <summary>
        /// Face calls take an IInputDevice, unlike the body and hands filter calls, which take a
        /// live input component. Modifier changes pass the from value and then the to value.
        /// </summary>
        public void TrackFaceFilterToggled(ActorFaceFilters faceFilter, bool enabled, IInputDevice device);
        public void TrackFaceModifierValueChanged(ActorFaceModifiers faceModifier, float valueFrom, float valueTo, IInputDevice device);
        public void TrackAllFaceFilterValuesReset(IInputDevice device);
        public void TrackFaceFilterValuesReset(ActorFaceFilters faceFiltersReset, IInputDevice device);

        /// <summary>
        /// Library search reports the query text with its result count and library type. Filter
        /// toggles add the filter's category and name.
        /// </summary>
        public void TrackLibraryTextSearchUsed(string query, int resultAmount, JalvorixSession.LibraryType libraryType);
        public void TrackLibrarySearchFilterToggled(bool toggledOn, string filterCategory, string filterName, JalvorixSession.LibraryType libraryType);
        /// <summary>
        /// Asset viewed takes the library type as a string, while the search calls take the
        /// LibraryType enum.
        /// </summary>
        public void TrackLibraryAssetViewed(MolibAssetMetaData assetMetaData, string libraryType);
        public void TrackLibraryAssetDownloaded(MolibAssetMetaData assetMetaData);
        public void TrackMotionLibraryCategoryViewed(string category);
        public void TrackMotionLibraryPublisherPageViewed(string publisher);
        public void TrackCartItemAdded(MolibAssetMetaData assetMetaData);
        public void TrackCartItemRemoved(MolibAssetMetaData assetMetaData);
        /// <summary>
        /// Purchases pass the full list of purchased item view data and a total price as an int.
        /// </summary>
        public void TrackCartItemsPurchased(List<MotionLibraryAssetViewData> purchasedItems, int totalPrice);

        /// <summary>
        /// The new value is always passed as a string, so int and float settings must be converted
        /// to text before they are reported.
        /// </summary>
        public void TrackSettingChanged(StudioSettingsEnum setting, string newSettingsValue);
        public void TrackMocopiPortChanged(UpdateType changeType);

        /// <summary>
        /// Returns a Task and takes a free-form event name and property dictionary, unlike the
        /// typed calls around it.
        /// </summary>
        public System.Threading.Tasks.Task TrackLiveProductionMetric(string eventName, Dictionary<string, object> eventProperties);

        /// <summary>
        /// Takes the left and right devices of an invalid pair, in that order.
        /// </summary>
        public void TrackSmartgloveInvalidPair(IJalvorixDevice leftSg, IJalvorixDevice rightSg);

        public void TrackGenericPopupShown(GenericPopups popup);
        public void TrackGenericPopupButtonClicked(GenericPopups popup);

        /// <summary>
        /// Preset added, edited and deleted pass only the preset type, while preset applied passes
        /// the preset itself.
        /// </summary>
        public void TrackPresetAdded(StudioPresetType type);
        public void TrackPresetEdited(StudioPresetType type);
        public void TrackPresetDeleted(StudioPresetType type);
        public void TrackPresetApplied(IStudioPreset preset);

        /// <summary>
        /// Attempt, cancel and skip each take the offered version info, the running Version and the
        /// update source. Only the attempt call adds a success flag.
        /// </summary>
        public void TrackStudioUpdateAttempt(IVersionInfo newVersionInfo, Version currentVersion, bool succeeded, UpdateSource source);
        public void TrackStudioUpdateAttemptCancelled(IVersionInfo newVersionInfo, Version currentVersion, UpdateSource source);
        public void TrackStudioUpdateSkipped(IVersionInfo newVersionInfo, Version currentVersion, UpdateSource source);
    }

    /// <summary>
    /// Bundles the clip and motion counts with the export options and world data, so
    /// TrackExportClips takes a single argument.
    /// </summary>
    public struct MixpanelExportData {
        public int ClipsCount;
        public int MotionsCount;
        public EntitiesExporters.Export.ExportOptions Options;
        public MixpanelWorldData WorldData;
    }

    /// <summary>
    /// Bundle for livestream start. As a struct it is copied on assignment, but every copy shares
    /// the same ConnectionItems list because List is a reference type.
    /// </summary>
    public struct MixpanelLivestreamingData {
        public Studio.LiveStreamFrames.Structs.LiveStreamingTarget Target;
        public List<Assets.Studio2.Scripts.Views.UI.LiveStreamingView.LiveStreamingConnectionItem> ConnectionItems;
        public bool IsLiveScene;
        public MixpanelWorldData WorldData;
    }

    /// <summary>
    /// The flag values nest: each one adds a bit to the previous value (1, 3, 7, 15, 31). So
    /// Production (15).HasFlag(Staging) is true, and every value except None contains Development.
    /// </summary>
    [Flags]
    public enum StudioUIEnvironment {
        None = 0,
        Development = 1,
        DevRelease = 3,
        Staging = 7,
        Production = 15,
        Settings = 31,
    }

    /// <summary>
    /// Represents which layout is being used
    /// </summary>
    public enum ViewLayoutType {
        /// <summary>
        /// Grid is 0, so a default ViewLayoutType value is Grid.
        /// </summary>
        Grid,
        List
    }
}
