/*
 * Drives the export side panel. It keeps one ExportOptions object in step with the scene
 * presenter. It fills each settings dropdown when that dropdown opens and writes the chosen value
 * back. It also exposes many read-only properties that the bound UI reads after each
 * RaiseOnValueChanged. Entitlements from the commercial manager decide which formats, presets and
 * root-naming choices are locked behind a paywall. Export turns the clip list, or the single
 * isolated clip, into ExportTask objects and hands them to the runtime in one of two ways: as one
 * tracked batch with a shared countdown of remaining tasks, or, behind a feature flag, as
 * independent tasks that each carry their own metric.
 */
using System;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Abstractions.Helper.IO;
using Entities.Exporters.FBX.Enumerables;
using Entities.Persistence.Notifications;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Assets.Studio2.Scripts.Models.Sources;
using Entities.Exporters;
using Entities.Exporters.FBX;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.UserRatingView;
using EntitiesExporters.Export;
using EntitiesExporters.FbxSdkWrapper;
using EntitiesExporters.Helper;
using Entities.Extensions;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Helper;
using Entities.Persistence;
using Entities.Persistence.IWorld;
using Jalvorix;
using Jalvorix.Configuration;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Serilog.Context;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.LiveProductionMetrics;
using Studio2.Scripts.Views.ExporterView;
using StudioRuntimes;
using StudioRuntimes.Utilities;
using StudioRuntimes.Exceptions;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;
using TaskManagement;
using UnityEngine;

namespace Studio2.Scripts.Views.ExporterView.UI
{
    /// <summary>
    /// View model for the export panel. Its dropdown fields are assigned in the Unity inspector,
    /// and its three managers come through StudioInject. Awake already dereferences
    /// _commercialManager, so injection has to happen before Awake runs.
    /// </summary>
    public class ExportPanel : SerializedPropertyBase
    {
        #region Fields
        /// <summary>
        /// Each dropdown has two handlers. The open request builds its option list, and the
        /// selection writes one field of _exportOptions. Both are hooked in Awake and unhooked in
        /// OnDestroy.
        /// </summary>
        [SerializeField] private GenericDropdownField exportFormatDropdownField;
        [SerializeField] private GenericDropdownField skeletonPresetDropdownField;
        [SerializeField] private GenericDropdownField skeletonTargetDropdownField;
        [SerializeField] private GenericDropdownField skeletonNamingDropdownField;
        [SerializeField] private GenericDropdownField skeletonReferencePoseDropdownField;
        [SerializeField] private GenericDropdownField skeletonRestPoseDropdownField;
        [SerializeField] private GenericDropdownField FbxFormatDropdownField;
        [SerializeField] private GenericDropdownField fbxFileVersionDropdownField;
        [SerializeField] private GenericDropdownField fpsDropdownField;
        [SerializeField] private GenericDropdownField _rootNodeNamingDropdownField;
        /// <summary>
        /// Receives the presenter's export list as its data source in Awake.
        /// </summary>
        [SerializeField] private ExportClipsManager exportClipsManager;

        /// <summary>
        /// Scene last reported by onSceneLoaded. Export tasks and metrics read its sceneId and
        /// world, so it has to be set before Export runs.
        /// </summary>
        private IStudioScene _activeScene;
        /// <summary>
        /// Clip currently isolated in the scene. While it is non-null, the panel exports only the
        /// presenter's active clip and listens to this clip's onValueUpdated.
        /// </summary>
        private UIClip _activeClip;
        /// <summary>
        /// Metric covering the whole batch in the older export flow. It is created on each run and
        /// closed as failed or succeeded once every task has reported back.
        /// </summary>
        ExportClipMetric _exportClipMetric;

        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly ICommercialManager _commercialManager;

        [StudioInject(StudioInjectionKey.IPresetsManager)]
        private readonly IPresetsManager _presetsManager;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        /// <summary>
        /// Read through the presenter on each access, so the panel keeps no copy of the export list
        /// of its own.
        /// </summary>
        private EventList<UIClip> _clipsToExport => ScenePresenter.instance.ClipsToExport;

        private Serilog.ILogger _logger;
        /// <summary>
        /// Working copy of the options. GetExportOptions replaces it from the presenter, and
        /// SaveExportOptions pushes it back whole after each edit.
        /// </summary>
        private ExportOptions _exportOptions = new ExportOptions();

        /// <summary>
        /// Read once in Awake from the ShowUseAimForThumb setting, defaulting to false.
        /// </summary>
        private bool _showUseAimForThumb;

        /// <summary>
        /// Delegates created on the first old-flow export and reused on later runs, so every run
        /// passes the same instances for cancel and failure.
        /// </summary>
        private Action _onExportCompleted_cached;
        private Action _onExportCancelled_cached;
        private Action<Exception> _onExportFailed_cached;
        /// <summary>
        /// Counts down from the number of tasks in a run. Each completion, cancellation or failure
        /// decrements it atomically, and the decrement that reaches zero finishes the run.
        /// </summary>
        private int _taskCounter;
        /// <summary>
        /// Number of tasks in the current old-flow run; SetExportingStatus uses it for the "n of
        /// total" text.
        /// </summary>
        private int _totalTaskCount;
        /// <summary>
        /// Number of failures in the current run. Before it is incremented, it is also the next
        /// free slot in _failedTaskExceptions.
        /// </summary>
        private int _failedTaskCounter;
        /// <summary>
        /// Sized to the number of tasks at the start of each run, so every task has room for one
        /// failure.
        /// </summary>
        private Exception[] _failedTaskExceptions;
        /// <summary>
        /// Last failure seen. When the run ends, its base exception picks the error code for the
        /// popup.
        /// </summary>
        private Exception _latestFailedTaskException;
        #endregion

        #region Properties
        /// <summary>
        /// Set to false when an old-flow export starts, so the progress view shows instead;
        /// ResetExportWindow brings it back.
        /// </summary>
        public bool MainExportWindowVisible { get; private set; } = true;
        /// <summary>
        /// Formats the selected team may export, set from entitlements. The format dropdown reads
        /// it when it opens, so SetCommercialManagerValues must have run first.
        /// </summary>
        public GarmeDor.models.AccessExportFileFormat[] AccessExportFileFormats { get; private set; }
        public bool AccessExportSkeletonPresetOverrides { get; private set; }
        public bool AccessExportAdvancedOptions { get; private set; }
        /// <summary>
        /// True between the start and end of an old-flow run; OldExportFlow returns at once while
        /// it is set.
        /// </summary>
        public bool IsExporting { get; private set; } = false;
        public bool ExportFinishedSuccess { get; private set; } = false;
        public bool ExportFinishedError { get; private set; } = false;

        /// <summary>
        /// Only a non-null active clip switches the panel into single-clip export.
        /// </summary>
        public bool IsInClipIsolationMode => _activeClip != null;
        /// <summary>
        /// True when GetCannotExportText returns null or whitespace. Evaluating it also runs
        /// UpdateCanExport on each clip with the current options.
        /// </summary>
        public bool CanExport => string.IsNullOrWhiteSpace(CannotExportText);
        public string ExportButtonText => GetExportButtonText();
        public string ExportDirectory => StudioRuntimeUnity.playerPrefs.ExportDirectory;
        public string ExportingStatusText { get; private set; }
        public string CannotExportText => GetCannotExportText();
        public float ExportProgress { get; private set; }
        /// <summary>
        /// Counts the presenter's list even in isolation mode; the button text checks isolation
        /// first.
        /// </summary>
        public bool ExportListIsEmpty => _clipsToExport.Count == 0;
        public string ExportListCount => _clipsToExport.Count.ToString();

        public string ExportFormat => _exportOptions.Format.ToString();
        public bool IsFileFormatOptionsExpanded { get; private set; } = false;
        /// <summary>
        /// Only CSV offers the per-channel CSV toggles.
        /// </summary>
        private bool CanChooseCSVOptions() => _exportOptions.Format == ExportFormats.CSV;
        /// <summary>
        /// The file-format section is offered when the helper allows choosing included data, or
        /// when the format is CSV.
        /// </summary>
        public bool HasFileFormatOptions =>
            ExportOptionsHelper.CanChooseIncludedData(_exportOptions) || CanChooseCSVOptions();

        /// <summary>
        /// Each section's content shows only when its condition holds and the section is also
        /// expanded; expansion comes from player prefs.
        /// </summary>
        public bool ShowFileFormatOptions =>
            ExportOptionsHelper.CanChooseIncludedData(_exportOptions) && IsFileFormatOptionsExpanded;
        public bool ShowFbxOptions => ExportOptionsHelper.CanChooseFbxOptions(_exportOptions) && IsFileFormatOptionsExpanded;
        public bool ShowCSVOptions => CanChooseCSVOptions() && IsFileFormatOptionsExpanded;
        public bool ShowFramerateOptions => true;
        public bool CanToggleEmbedTextures => ExportOptionsHelper.CanChooseEmbedTextures(_exportOptions);
        public bool CanToggleExtractRootMotion => ExportOptionsHelper.CanChooseExtractRootMotion(_exportOptions);
        public bool CanToggleExportSeparateFiles => ExportOptionsHelper.CanChooseExportSeparateFile(_exportOptions);
        /// <summary>
        /// The reset button is enabled only while the options differ from the helper's idea of the
        /// defaults.
        /// </summary>
        public bool CanResetOptionsToDefault => !ExportOptionsHelper.AreDefaultOptions(_exportOptions);

        public bool IsSkeletonOptionsExpanded { get; private set; } = false;
        public bool ShowUseAimForThumb => _showUseAimForThumb;

        /// <summary>
        /// The info box shows when the team lacks preset overrides, or when the current options
        /// would retarget the skeleton.
        /// </summary>
        public bool ShowSkeletonPresetsInfoBox => !AccessExportSkeletonPresetOverrides || ShowSkeletonOverrideWarning;
        /// <summary>
        /// Replaces the normal tooltip on the target, naming and pose fields while the chosen
        /// preset cannot be customized.
        /// </summary>
        private const string DEFAULT_TOOLTIP_SELECT_CUSTOM_PRESET = "Use the Custom preset to modify this value";
        /// <summary>
        /// True when the team may override presets but the current preset is fixed. For example, an
        /// entitled team on a non-customizable preset sees the custom-preset hint on all four
        /// skeleton fields.
        /// </summary>
        public bool ShowSelectCustomPresetTooltip =>
            AccessExportSkeletonPresetOverrides &&
            !ExportOptionsHelper.CanCustomizeSkeletonOptions(_exportOptions);
        public bool ShowSkeletonOverrideWarning =>
            ExportOptionsHelper.WillRetargetNewtonSkeleton(_exportOptions);

        /// <summary>
        /// The skeleton fields can be edited only when entitlement and preset both allow it.
        /// </summary>
        public bool IsSkeletonPresetOptionsEnabled =>
            AccessExportSkeletonPresetOverrides &&
            ExportOptionsHelper.CanCustomizeSkeletonOptions(_exportOptions);

        /// <summary>
        /// Display names and tooltips are looked up from the enum value through the matching
        /// enumerable, not stored on the panel.
        /// </summary>
        public string SelectedPresetName => ExportOptionsPresetEnumerable.GetExportPresetInfo(_exportOptions.SkeletonPreset).Name;
        public string SelectedPresetTooltip => ExportOptionsPresetEnumerable.GetExportPresetInfo(_exportOptions.SkeletonPreset).Tooltip;

        public string SelectedSkeletonTarget => ExportSkeletonTargetEnumerable.GetExportPresetInfo(_exportOptions.SkeletonTarget).Name;
        public string SelectedSkeletonTargetTooltip =>
            ShowSelectCustomPresetTooltip
                ? DEFAULT_TOOLTIP_SELECT_CUSTOM_PRESET
                : ExportSkeletonTargetEnumerable.GetExportPresetInfo(_exportOptions.SkeletonTarget).Tooltip;

        public string SelectedSkeletonNamingSet =>
            ExportSkeletonNamingSetEnumerable.GetExportPresetInfo(_exportOptions.NamingSet).Name;
        public string SelectedSkeletonNamingSetTooltip =>
            ShowSelectCustomPresetTooltip
                ? DEFAULT_TOOLTIP_SELECT_CUSTOM_PRESET
                : ExportSkeletonNamingSetEnumerable.GetExportPresetInfo(_exportOptions.NamingSet).Tooltip;

        public string SelectedSkeletonReferencePose =>
            ExportSkeletonPoseEnumerable.GetExportPresetInfo(_exportOptions.ReferencePose).Name;
        public string SelectedSkeletonReferencePoseTooltip =>
            ShowSelectCustomPresetTooltip
                ? DEFAULT_TOOLTIP_SELECT_CUSTOM_PRESET
                : ExportSkeletonPoseEnumerable.GetExportPresetInfo(_exportOptions.ReferencePose).Tooltip;
        public string SelectedSkeletonRestPose => ExportSkeletonPoseEnumerable.GetExportPresetInfo(_exportOptions.RestPose).Name;
        public string SelectedSkeletonRestPoseTooltip =>
            ShowSelectCustomPresetTooltip
                ? DEFAULT_TOOLTIP_SELECT_CUSTOM_PRESET
                : ExportSkeletonPoseEnumerable.GetExportPresetInfo(_exportOptions.RestPose).Tooltip;

        /// <summary>
        /// The four included-data flags map straight onto options with the same meaning.
        /// </summary>
        public bool HasBodySkeleton => _exportOptions.ExportBodySkeleton;
        public bool HasTrackers => _exportOptions.ExportTrackers;
        public bool HasFace => _exportOptions.ExportFace;
        public bool HasBodyMesh => _exportOptions.ExportMesh;

        public string FbxFileFormat => _exportOptions.FbxFileFormat.ToString();
        public string FbxFileVersion => _exportOptions.FbxFileVersion.ToString();
        /// <summary>
        /// Framerate is a double, so this text is the double's string form, which is also the value
        /// marked as selected when the fps dropdown opens.
        /// </summary>
        public string Fps => _exportOptions.Framerate.ToString();

        public string FpsPlaceholderText { get; private set; } = "...";
        
        public bool EmbedTextures => _exportOptions.EmbedTextures;
        public bool IsMoreSettingsExpanded { get; private set; } = false;
        public bool ExportAtTimeZero => _exportOptions.StartAnimationAtTimeZero;
        public bool ExportInbetweenShapes => _exportOptions.ExportInbetweenShapes;
        public bool UseConstantKeyReducer => _exportOptions.UseConstKeyReducer;
        public bool SkipActorSecondRootBone => _exportOptions.SkipActorSecondRootBone;
        public bool ExportReferencePose => _exportOptions.ExportReferencePose;
        public bool ExtractRootMotion => _exportOptions.ExtractRootMotion;
        /// <summary>
        /// Mesh options show only when the helper says a mesh will be exported with these options.
        /// </summary>
        public bool ShowAdvancedMeshOptions => ExportOptionsHelper.WillExportMesh(_exportOptions);
        /// <summary>
        /// Reference pose, time zero, in-between shapes and constant key reducer are all hidden for
        /// CSV.
        /// </summary>
        public bool ShowReferencePoseOptions => !(_exportOptions.Format == ExportFormats.CSV);
        public bool ShowExportAtTimeZeroOptions => !(_exportOptions.Format == ExportFormats.CSV);
        public bool ShowExportInbetweenShapesOptions => !(_exportOptions.Format == ExportFormats.CSV);
        public bool ShowUseConstantKeyReducerOptions => !(_exportOptions.Format == ExportFormats.CSV);
        public bool ExportMeshAsSceneRoot => _exportOptions.AlwaysExportMeshAsSceneRoot;
        /// <summary>
        /// Skip-second-root and root-node naming need helper approval and a non-CSV format.
        /// </summary>
        public bool ShowSkipActorSecondRootBone =>
            ExportOptionsHelper.CanSetSkipActorRootNode(_exportOptions) && !(_exportOptions.Format == ExportFormats.CSV);
        public bool ShowRootNodeNamingOverride =>
            ExportOptionsHelper.CanSetCustomRootNodeName(_exportOptions) && ! (_exportOptions.Format == ExportFormats.CSV);

        public bool ExportAsSeparateFiles => _exportOptions.ExportAsSeparateFiles;
        public bool OverrideExistingFiles => _exportOptions.OverrideExistingFiles;

        public bool CSVPosition => _exportOptions.CSVPosition;
        public bool CSVVelocity => _exportOptions.CSVVelocity;
        public bool CSVAcceleration => _exportOptions.CSVAcceleration;
        public bool CSVAngularVelocity => _exportOptions.CSVAngularVelocity;
        public bool CSVAngularAcceleration => _exportOptions.CSVAngularAcceleration;

        public bool UseAimForThumb => _exportOptions.UseAimForThumb;

        public bool IsClipsExpanded { get; private set; } = true;

        /// <summary>
        /// Shown through the option attribute's display name; the root-naming selection handler
        /// maps that name back to the enum.
        /// </summary>
        public string RootNodeNaming =>
            ExportOptionAttributeHelper.GetExportOptionInfo(_exportOptions.RootNodeNaming).Name;
        #endregion

        /// <summary>
        /// Parses the text as a double. If parsing fails, the current framerate stays, so "30" sets
        /// 30 while "abc" leaves it unchanged; the options are saved in both cases.
        /// </summary>
        public void SetFramerateValue(string stringValue)
        {
           _exportOptions.Framerate = Double.TryParse(stringValue, out var fps) ? fps : _exportOptions.Framerate;
           SaveExportOptions();
        }

        #region Events
        /// <summary>
        /// Wires the logger, the clip list source, every dropdown pair, and the presenter and
        /// entitlement events. It then applies the current entitlements and restores three saved
        /// section states.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ExportPanel>().WithUnityContext(this);
            _showUseAimForThumb =
                SettingsManager.Current.GetValue<bool>("ExportPanel:ShowUseAimForThumb", false);
            
            exportClipsManager.SetDataSource(_clipsToExport);
            // Adding or removing a clip attaches or detaches its onValueUpdated handler, which
            // keeps the exportability text current.
            _clipsToExport.onItemAdded += ClipsToExport_onItemAdded;
            _clipsToExport.onItemRemoved += ClipsToExport_onItemRemoved;
            exportFormatDropdownField.onDropdownOpenRequest += ExportFormatDropdownField_onDropdownOpenRequest;
            exportFormatDropdownField.onDropdownOptionSelected += ExportFormatDropdownField_onDropdownOptionSelected;
            skeletonPresetDropdownField.onDropdownOpenRequest += SkeletonPresetDropdownField_onDropdownOpenRequest;
            skeletonPresetDropdownField.onDropdownOptionSelected += SkeletonPresetDropdownField_onDropdownOptionSelected;
            skeletonTargetDropdownField.onDropdownOpenRequest += SkeletonTargetDropdownField_onDropdownOpenRequest;
            skeletonTargetDropdownField.onDropdownOptionSelected += SkeletonTargetDropdownField_onDropdownOptionSelected;
            skeletonNamingDropdownField.onDropdownOpenRequest += SkeletonNamingDropdownField_onDropdownOpenRequest;
            skeletonNamingDropdownField.onDropdownOptionSelected += SkeletonNamingDropdownField_onDropdownOptionSelected;
            skeletonReferencePoseDropdownField.onDropdownOpenRequest += SkeletonReferencePoseDropdownField_onDropdownOpenRequest;
            skeletonReferencePoseDropdownField.onDropdownOptionSelected += SkeletonReferencePoseDropdownField_onDropdownOptionSelected;
            skeletonRestPoseDropdownField.onDropdownOpenRequest += SkeletonRestPoseDropdownField_onDropdownOpenRequest;
            skeletonRestPoseDropdownField.onDropdownOptionSelected += SkeletonRestPoseDropdownField_onDropdownOptionSelected;
            FbxFormatDropdownField.onDropdownOpenRequest += FbxFormatDropdownField_onDropdownOpenRequest;
            FbxFormatDropdownField.onDropdownOptionSelected += FbxFormatDropdownField_onDropdownOptionSelected;
            fbxFileVersionDropdownField.onDropdownOpenRequest += FbxFileVersionDropdownField_onDropdownOpenRequest;
            fbxFileVersionDropdownField.onDropdownOptionSelected += FbxFileVersionDropdownField_onDropdownOptionSelected;
            fpsDropdownField.onDropdownOpenRequest += FpsDropdownField_onDropdownOpenRequest;
            fpsDropdownField.onDropdownOptionSelected += FpsDropdownField_onDropdownOptionSelected;
            _rootNodeNamingDropdownField.onDropdownOpenRequest += RootNodeNamingDropdownField_onDropdownOpenRequest;
            _rootNodeNamingDropdownField.onDropdownOptionSelected += RootNodeNamingDropdownField_onDropdownOptionSelected;

            // Scene loads reset the window, active-clip changes switch isolation mode, and option
            // updates reload the working copy.
            ScenePresenter.instance.onSceneLoaded += ScenePresenter_onSceneLoaded;
            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onExportOptionsUpdated += ScenePresenter_onExportOptionsUpdated;
            _commercialManager.onSelectedTeamEntitlementsChanged += CommercialManager_onSelectedTeamEntitlementsChanged;
            // Entitlements are applied once here so the access flags are set before any dropdown
            // opens; later changes arrive through the event.
            SetCommercialManagerValues(_commercialManager.GetSelectedTeamEntitlementsOrDefault());

            // Each collapsible section's state comes from player prefs, with false used when
            // nothing is stored.
            IsMoreSettingsExpanded =
               StudioRuntimeUnity.playerPrefs.GetCollapsibleSectionState(CollapsibleSections.EXPORT_ADVANCED_SETTINGS, false);
            IsFileFormatOptionsExpanded =
                StudioRuntimeUnity.playerPrefs.GetCollapsibleSectionState(CollapsibleSections.EXPORT_FILE_FORMAT_OPTIONS, false);
            IsSkeletonOptionsExpanded =
                StudioRuntimeUnity.playerPrefs.GetCollapsibleSectionState(CollapsibleSections.EXPORT_SKELETON_PRESET_OPTIONS, false);
        }

        /// <summary>
        /// Options are loaded in Start, after Awake has hooked up the presenter events.
        /// </summary>
        private void Start()
        {
            GetExportOptions();
        }

        /// <summary>
        /// Mirrors Awake by removing each handler. It then detaches from the isolated clip and from
        /// every clip still in the export list, so no clip keeps calling into a destroyed panel.
        /// </summary>
        private void OnDestroy()
        {
           
            _clipsToExport.onItemAdded -= ClipsToExport_onItemAdded;
            _clipsToExport.onItemRemoved -= ClipsToExport_onItemRemoved;
            exportFormatDropdownField.onDropdownOpenRequest -= ExportFormatDropdownField_onDropdownOpenRequest;
            exportFormatDropdownField.onDropdownOptionSelected -= ExportFormatDropdownField_onDropdownOptionSelected;
            skeletonPresetDropdownField.onDropdownOpenRequest -= SkeletonPresetDropdownField_onDropdownOpenRequest;
            skeletonPresetDropdownField.onDropdownOptionSelected -= SkeletonPresetDropdownField_onDropdownOptionSelected;
            skeletonTargetDropdownField.onDropdownOpenRequest -= SkeletonTargetDropdownField_onDropdownOpenRequest;
            skeletonTargetDropdownField.onDropdownOptionSelected -= SkeletonTargetDropdownField_onDropdownOptionSelected;
            skeletonNamingDropdownField.onDropdownOpenRequest -= SkeletonNamingDropdownField_onDropdownOpenRequest;
            skeletonNamingDropdownField.onDropdownOptionSelected -= SkeletonNamingDropdownField_onDropdownOptionSelected;
            skeletonReferencePoseDropdownField.onDropdownOpenRequest -= SkeletonReferencePoseDropdownField_onDropdownOpenRequest;
            skeletonReferencePoseDropdownField.onDropdownOptionSelected -= SkeletonReferencePoseDropdownField_onDropdownOptionSelected;
            skeletonRestPoseDropdownField.onDropdownOpenRequest -= SkeletonRestPoseDropdownField_onDropdownOpenRequest;
            skeletonRestPoseDropdownField.onDropdownOptionSelected -= SkeletonRestPoseDropdownField_onDropdownOptionSelected;
            FbxFormatDropdownField.onDropdownOpenRequest -= FbxFormatDropdownField_onDropdownOpenRequest;
            FbxFormatDropdownField.onDropdownOptionSelected -= FbxFormatDropdownField_onDropdownOptionSelected;
            fbxFileVersionDropdownField.onDropdownOpenRequest -= FbxFileVersionDropdownField_onDropdownOpenRequest;
            fbxFileVersionDropdownField.onDropdownOptionSelected -= FbxFileVersionDropdownField_onDropdownOptionSelected;
            fpsDropdownField.onDropdownOpenRequest -= FpsDropdownField_onDropdownOpenRequest;
            fpsDropdownField.onDropdownOptionSelected -= FpsDropdownField_onDropdownOptionSelected;
            _rootNodeNamingDropdownField.onDropdownOpenRequest -= RootNodeNamingDropdownField_onDropdownOpenRequest;
            _rootNodeNamingDropdownField.onDropdownOptionSelected -= RootNodeNamingDropdownField_onDropdownOptionSelected;

            ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onExportOptionsUpdated -= ScenePresenter_onExportOptionsUpdated;
            _commercialManager.onSelectedTeamEntitlementsChanged -= CommercialManager_onSelectedTeamEntitlementsChanged;

            if (_activeClip != null)
            {
                _activeClip.onValueUpdated -= Clip_onValueUpdated;
            }

            foreach (var clip in _clipsToExport)
            {
                clip.onValueUpdated -= Clip_onValueUpdated;
            }
        }

        /// <summary>
        /// Stores the scene used by exports and returns the panel to its main view for the new
        /// scene.
        /// </summary>
        private void ScenePresenter_onSceneLoaded(object sender, IStudioScene e)
        {
            _activeScene = e;
            ResetExportWindow();
        }

        /// <summary>
        /// Moves the onValueUpdated subscription from the old active clip to the new one, so only
        /// one isolated clip is ever listened to.
        /// </summary>
        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs e)
        {
            if (_activeClip != null)
            {
                _activeClip.onValueUpdated -= Clip_onValueUpdated;
            }

            _activeClip = e.ActiveUIClip;

            if (_activeClip != null)
            {
                _activeClip.onValueUpdated += Clip_onValueUpdated;
            }

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Reloads through GetExportOptions instead of taking e directly, so the copy passes
        /// through the entitlement reset.
        /// </summary>
        private void ScenePresenter_onExportOptionsUpdated(object sender, ExportOptions e)
        {
            GetExportOptions();
        }

        private void CommercialManager_onSelectedTeamEntitlementsChanged(object sender,
            IPlanEntitlements e)
        {
            SetCommercialManagerValues(e);
        }

        private void ClipsToExport_onItemAdded(object sender, UIClip e)
        {
            e.onValueUpdated += Clip_onValueUpdated;
            RaiseOnValueChanged();
        }

        private void ClipsToExport_onItemRemoved(object sender, UIClip e)
        {
            e.onValueUpdated -= Clip_onValueUpdated;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Any change on a watched clip re-raises the panel, which makes bindings re-read
        /// properties such as CannotExportText.
        /// </summary>
        private void Clip_onValueUpdated(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }


        /// <summary>
        /// Maps an export format to its entitlement entry. Any value outside the four mapped
        /// formats throws NotSupportedException, and this would surface while the format dropdown
        /// is being built.
        /// </summary>
        private GarmeDor.models.AccessExportFileFormat GetAccessExportFileFormat(ExportFormats format)
        {
            switch (format)
            {
                case ExportFormats.FBX:
                    return GarmeDor.models.AccessExportFileFormat.FBX;
                case ExportFormats.BVH:
                    return GarmeDor.models.AccessExportFileFormat.BVH;
                case ExportFormats.GLTF:
                    return GarmeDor.models.AccessExportFileFormat.GLTF;
                case ExportFormats.CSV:
                    return GarmeDor.models.AccessExportFileFormat.CSV;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Lists every ExportFormats value. When a value has no export-option info, it falls back
        /// to an attribute built from its description.
        /// </summary>
        private void ExportFormatDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var options = new EventList<GenericDropdownOption>();
            foreach (ExportFormats enumValue in Enum.GetValues(typeof(ExportFormats)))
            {
                var exportOption = enumValue.GetExportOptionInfo() ??
                                   new ExportOptionAttribute(enumValue.GetDescription());
                // GLTF appears only while its hide-feature flag is visible. Every other format is
                // always listed.
                if (exportOption.Name != ExportFormats.GLTF.ToString() || HideFeaturesManager.GltfExport.isVisible)
                {
                    // A format is locked only if it is marked advanced and its mapped entry is
                    // missing from the team's allowed formats.
                    var isLocked = exportOption.IsAdvanced &&
                                   !AccessExportFileFormats.Contains(GetAccessExportFileFormat(enumValue));
                    options.Add(new GenericDropdownOption(exportOption.Name, null, isLocked));
                }
            }

            exportFormatDropdownField.InitializeDropdown(options, ExportFormat);
        }

        /// <summary>
        /// The presets depend on the current format. Advanced presets are locked when the team
        /// lacks preset overrides.
        /// </summary>
        private void SkeletonPresetDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var options = new EventList<GenericDropdownOption>(
                new ExportOptionsPresetEnumerable(_exportOptions.Format).Select(x =>
                    new GenericDropdownOption(x.Name, null, !AccessExportSkeletonPresetOverrides && x.IsAdvanced)));

            skeletonPresetDropdownField.InitializeDropdown(options, SelectedPresetName);
        }

        /// <summary>
        /// Target, naming and pose lists depend on the format but are never locked;
        /// ShowSelectCustomPresetTooltip guides the user instead.
        /// </summary>
        private void SkeletonTargetDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var options = new EventList<GenericDropdownOption>(
                new ExportSkeletonTargetEnumerable(_exportOptions.Format).Select(x =>
                    new GenericDropdownOption(x.Name)));

            skeletonTargetDropdownField.InitializeDropdown(options, SelectedSkeletonTarget);
        }

        private void SkeletonNamingDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var options = new EventList<GenericDropdownOption>(
                new ExportSkeletonNamingSetEnumerable(_exportOptions.Format).Select(x =>
                    new GenericDropdownOption(x.Name))
            );

            skeletonNamingDropdownField.InitializeDropdown(options, SelectedSkeletonNamingSet);
        }

        private void SkeletonReferencePoseDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var options = new EventList<GenericDropdownOption>(
                new ExportSkeletonPoseEnumerable(_exportOptions.Format).Select(x => new GenericDropdownOption(x.Name))
            );

            skeletonReferencePoseDropdownField.InitializeDropdown(options, SelectedSkeletonReferencePose);
        }

        /// <summary>
        /// The rest pose uses the same pose enumerable as the reference pose, so both list the same
        /// choices.
        /// </summary>
        private void SkeletonRestPoseDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var options = new EventList<GenericDropdownOption>(
                new ExportSkeletonPoseEnumerable(_exportOptions.Format).Select(x => new GenericDropdownOption(x.Name))
            );

            skeletonRestPoseDropdownField.InitializeDropdown(options, SelectedSkeletonRestPose);
        }

        private void FbxFormatDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var options = new EventList<GenericDropdownOption>(
                new FbxFormatEnumerable().Select(x => new GenericDropdownOption(x.ToString())));

            FbxFormatDropdownField.InitializeDropdown(options, FbxFileFormat);
        }

        private void FbxFileVersionDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var options = new EventList<GenericDropdownOption>(
                new FbxFileVersionEnumerable().Select(x => new GenericDropdownOption(x.ToString()))
            );

            fbxFileVersionDropdownField.InitializeDropdown(options, FbxFileVersion);
        }

        /// <summary>
        /// Each fps option shows its name followed by a " fps" suffix.
        /// </summary>
        private void FpsDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var options = new EventList<GenericDropdownOption>(
                new ExportOptionsFpsEnumerable().Select(x => new GenericDropdownOption(x.Name, null, false, " fps"))
            );

            fpsDropdownField.InitializeDropdown(options, Fps);
        }

        /// <summary>
        /// Root-node naming options lock their advanced entries when the team lacks advanced export
        /// options.
        /// </summary>
        private void RootNodeNamingDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            var options = new EventList<GenericDropdownOption>(
                new ExportOptionsEnumerable(typeof(ExportRootNodeNaming)).Select(x =>
                    new GenericDropdownOption(x.Name, null, !AccessExportAdvancedOptions && x.IsAdvanced)));
            _rootNodeNamingDropdownField.InitializeDropdown(options, RootNodeNaming);
        }

        #region Dropdown option selects
        // export format
        public void ExportFormatDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption exportFormat)
        {
            // A locked choice opens the file-format paywall and returns, leaving the format as it
            // was.
            if (exportFormat.IsLocked)
            {
                FloatingPanel
                    .Get<GenericPaywallFloatingPanel>(FloatingPanelIdentity.COMMERCIAL_FLOWS_GENERIC_MODAL)
                    .SetPaywallTypeAndOpen(GenericPaywallTypes.EXPORT_FILE_FORMATS, "export_file_format_dropdown");
                return;
            }
            
            // The option name is mapped back to a format. Unlike the other selections, this one
            // also refreshes the view, because the format decides which sections show.
            _exportOptions.Format = FBXExporterHelper.GetExportFormat(exportFormat.Name);
            SaveExportOptions();
            RaiseOnValueChanged();
        }

        public void SkeletonPresetDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption skeletonPreset)
        {
            // A locked preset opens the skeleton-override paywall and returns without changing the
            // preset.
            if (skeletonPreset.IsLocked)
            {
                FloatingPanel
                    .Get<GenericPaywallFloatingPanel>(FloatingPanelIdentity.COMMERCIAL_FLOWS_GENERIC_MODAL)
                    .SetPaywallTypeAndOpen(GenericPaywallTypes.EXPORT_SKELETON_OVERRIDES, "export_skeleton_preset_dropdown");
                return;
            }
            
            _exportOptions.SkeletonPreset = ExportOptionsPresetEnumerable.GetExportPreset(skeletonPreset.Name);
            SaveExportOptions();
        }

        private void SkeletonTargetDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption skeletonTarget)
        {
            _exportOptions.SkeletonTarget = ExportSkeletonTargetEnumerable.GetExportPreset(skeletonTarget.Name);
            SaveExportOptions();
        }

        private void SkeletonNamingDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption skeletonNaming)
        {
            _exportOptions.NamingSet = ExportSkeletonNamingSetEnumerable.GetExportPreset(skeletonNaming.Name);
            SaveExportOptions();
        }

        private void SkeletonReferencePoseDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption referencePose)
        {
            _exportOptions.ReferencePose = ExportSkeletonPoseEnumerable.GetExportPreset(referencePose.Name);
            SaveExportOptions();
        }

        private void SkeletonRestPoseDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption restPose)
        {
            _exportOptions.RestPose = ExportSkeletonPoseEnumerable.GetExportPreset(restPose.Name);
            SaveExportOptions();
        }

        // fbx file format
        private void FbxFormatDropdownField_onDropdownOptionSelected(object sender, GenericDropdownOption fbxFormat)
        {
            _exportOptions.FbxFileFormat = FBXExporterHelper.GetFbxFormat(fbxFormat.Name);
            SaveExportOptions();
        }

        // fbx version
        public void FbxFileVersionDropdownField_onDropdownOptionSelected(object sender,
            GenericDropdownOption fbxFileVersion)
        {
            _exportOptions.FbxFileVersion = FBXExporterHelper.GetFbxFileVersion(fbxFileVersion.Name);
            SaveExportOptions();
        }

        // Framerate
        public void FpsDropdownField_onDropdownOptionSelected(object sender, GenericDropdownOption fpsValue)
        {
            // Shares parsing and saving with SetFramerateValue, so a name that cannot be parsed
            // keeps the old framerate.
            SetFramerateValue(fpsValue.Name);
        }

        private void RootNodeNamingDropdownField_onDropdownOptionSelected(object sender, GenericDropdownOption e)
        {
            // Throws InvalidCastException when the name matches no ExportRootNodeNaming value,
            // leaving the options unchanged.
            if (!ExportOptionAttributeHelper.TryGetExportOptionEnumFromName(e.Name, out ExportRootNodeNaming value))
                throw new InvalidCastException($"Failed to cast {e.Name} to ExportRootNodeNaming");
            _exportOptions.RootNodeNaming = value;
            SaveExportOptions();
        }

        #endregion

        #endregion

        #region Methods
        /// <summary>
        /// Copies the three access flags from the entitlements and refreshes. This is needed
        /// because lock states, tooltips and enabled states all read these flags.
        /// </summary>
        private void SetCommercialManagerValues(IPlanEntitlements entitlements)
        {
            AccessExportFileFormats = entitlements.AccessExportFileFormats;
            AccessExportSkeletonPresetOverrides = entitlements.AccessExportSkeletonPresetOverrides;
            AccessExportAdvancedOptions = entitlements.AccessExportAdvancedOptions;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Pushes the whole working options object to the presenter; every edit in this panel goes
        /// through here.
        /// </summary>
        private void SaveExportOptions()
        {
            ScenePresenter.instance.ChangeExportOptions(_exportOptions);
        }

        /// <summary>
        /// Pulls the options from the presenter, then passes them by reference to the entitlement
        /// reset. That call may adjust the values or replace the object before the view refreshes.
        /// </summary>
        private void GetExportOptions()
        {
            _exportOptions = ScenePresenter.instance.GetExportOptions();
            StudioRuntimeUnity.ResetExportOptionsToActiveTeamEntitlementsDefaults(ref _exportOptions);
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Unlike the other sections, the clip-list expansion is kept only in memory and starts
        /// expanded.
        /// </summary>
        public void ToggleIsClipsExpanded()
        {
            IsClipsExpanded = !IsClipsExpanded;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// The player-prefs toggle returns the new state, and it is stored so the Show properties
        /// can read it.
        /// </summary>
        public void ToggleIsFileFormatOptionsExpanded()
        {
            IsFileFormatOptionsExpanded =
                StudioRuntimeUnity.playerPrefs.ToggleCollapsibleSection(CollapsibleSections
                    .EXPORT_FILE_FORMAT_OPTIONS);
            RaiseOnValueChanged();
        }

        public void ToggleIsSkeletonOptionsExpanded()
        {
            IsSkeletonOptionsExpanded =
                StudioRuntimeUnity.playerPrefs.ToggleCollapsibleSection(CollapsibleSections
                    .EXPORT_SKELETON_PRESET_OPTIONS);
            RaiseOnValueChanged();
        }

        public void ToggleIsMoreSettingsExpanded()
        {
            IsMoreSettingsExpanded =
                StudioRuntimeUnity.playerPrefs.ToggleCollapsibleSection(CollapsibleSections
                    .EXPORT_ADVANCED_SETTINGS);
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Clears both result flags and the exporting flag and shows the main window again; used on
        /// scene load and on return from the result view.
        /// </summary>
        private void ResetExportWindow()
        {
            MainExportWindowVisible = true;
            IsExporting = false;
            ExportFinishedSuccess = false;
            ExportFinishedError = false;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// In isolation mode this is a one-item list holding the presenter's active clip; otherwise
        /// it is the live export list.
        /// </summary>
        private IEnumerable<UIClip> GetClipsToExport()
        {
            return IsInClipIsolationMode
                ? new List<UIClip> { ScenePresenter.instance.ActiveUIClip }
                : _clipsToExport;
        }

        /// <summary>
        /// Isolation mode wins over the list count, so the button says "Export clip" even when the
        /// list is empty.
        /// </summary>
        private string GetExportButtonText()
        {
            if (IsInClipIsolationMode)
            {
                return "Export clip";
            }
            else if (ExportListIsEmpty)
            {
                return "No clips selected";
            }
            else
            {
                // The count text comes from SingularPluralCountText with "clip" as the noun.
                return $"Export {UiUtilities.SingularPluralCountText(_clipsToExport.Count, "clip")}";
            }
        }

        /// <summary>
        /// Returns a message when nothing is selected. Otherwise it joins each failing clip's
        /// reason with a newline. For example, a passing clip and a clip failing with reason R give
        /// "R\n", and when all clips pass the result stays null.
        /// </summary>
        private string GetCannotExportText()
        {
            if (GetClipsToExport().Count() <= 0)
            {
                return "Select one or more clips to export.";
            }

            string reasons = null;
            foreach (var uiClip in GetClipsToExport())
            {
                // Each check re-runs UpdateCanExport with the current options, so the reasons
                // follow the latest settings.
                uiClip.UpdateCanExport(_exportOptions);

                if (!uiClip.CanExport)
                {
                    reasons += uiClip.CannotExportReason + "\n";
                }
            }

            return reasons;
        }

        /// <summary>
        /// Lets player prefs pick and store the folder, starting from the current one, then
        /// refreshes so the shown path updates.
        /// </summary>
        public void BrowseForFolder()
        {
            StudioRuntimeUnity.playerPrefs.SelectExportDirectory(ExportDirectory);
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Opens the folder only if it exists; otherwise it posts an error notification that names
        /// the path.
        /// </summary>
        public void OpenExportedFolder()
        {
            if (IOHelper.DirectoryExists(ExportDirectory))
            {
                CrossPlatform.OpenFolder(ExportDirectory);
            }
            else
            {
                NotificationSystem.Log(
                    $"Export path {ExportDirectory} not found - please choose another folder",
                    NotificationType.ERROR);
            }
        }

        /// <summary>
        /// Starting hides the main window. Stopping records either success or error.
        /// ResetExportWindow is the only place that clears both result flags.
        /// </summary>
        private void SetExporting(bool isExporting, bool exportFailed = false)
        {
            if (isExporting)
            {
                MainExportWindowVisible = false;
                IsExporting = true;
            }
            else
            {
                IsExporting = false;

                if (exportFailed)
                {
                    ExportFinishedError = true;
                }
                else
                {
                    ExportFinishedSuccess = true;
                }
            }

            RaiseOnValueChanged();
        }

        public void ReturnToExportWindow()
        {
            ResetExportWindow();
        }

        /// <summary>
        /// Replaces the options with a fresh ExportOptions and saves it.
        /// </summary>
        public void ResetOptionsToDefault()
        {
            _exportOptions = new ExportOptions();
            SaveExportOptions();
        }

        /// <summary>
        /// Each toggle below flips one option and saves it. The Show and CanToggle properties
        /// decide which toggles the UI offers for the current format.
        /// </summary>
        public void ToggleExportBodySkeleton()
        {
            _exportOptions.ExportBodySkeleton = !_exportOptions.ExportBodySkeleton;
            SaveExportOptions();
        }

        public void ToggleExportTrackers()
        {
            _exportOptions.ExportTrackers = !_exportOptions.ExportTrackers;
            SaveExportOptions();
        }

        public void ToggleExportFace()
        {
            _exportOptions.ExportFace = !_exportOptions.ExportFace;
            SaveExportOptions();
        }

        public void ToggleExportBodyMesh()
        {
            _exportOptions.ExportMesh = !_exportOptions.ExportMesh;
            SaveExportOptions();
        }

        public void ToggleExportReferencePose()
        {
            _exportOptions.ExportReferencePose = !_exportOptions.ExportReferencePose;
            SaveExportOptions();
        }

        public void ToggleExtractRootMotion()
        {
            _exportOptions.ExtractRootMotion = !_exportOptions.ExtractRootMotion;
            SaveExportOptions();
        }

        /// <summary>
        /// Flips StartAnimationAtTimeZero, which the UI reads as ExportAtTimeZero.
        /// </summary>
        public void ToggleTrimEmptyStartSpace()
        {
            _exportOptions.StartAnimationAtTimeZero = !_exportOptions.StartAnimationAtTimeZero;
            SaveExportOptions();
        }

        public void ToggleExportInbetweenShapes()
        {
            _exportOptions.ExportInbetweenShapes = !_exportOptions.ExportInbetweenShapes;
            SaveExportOptions();
        }

        public void ToggleUseConstantKeyReducer()
        {
            _exportOptions.UseConstKeyReducer = !_exportOptions.UseConstKeyReducer;
            SaveExportOptions();
        }

        public void ToggleSkipActorSecondRootBone()
        {
            _exportOptions.SkipActorSecondRootBone = !_exportOptions.SkipActorSecondRootBone;
            SaveExportOptions();
        }

        public void ToggleEmbedTextures()
        {
            _exportOptions.EmbedTextures = !_exportOptions.EmbedTextures;
            SaveExportOptions();
        }

        /// <summary>
        /// Flips ExportAsSeparateFiles, which AddClipToExportTasks reads to decide how a player
        /// holding several clips is named.
        /// </summary>
        public void ToggleExportAsSeparateFiles()
        {
            _exportOptions.ExportAsSeparateFiles = !_exportOptions.ExportAsSeparateFiles;

            SaveExportOptions();
        }

        public void ToggleOverrideExistingFiles()
        {
            _exportOptions.OverrideExistingFiles = !_exportOptions.OverrideExistingFiles;
            SaveExportOptions();
        }

        public void ToggleExportMeshAsSceneRoot()
        {
            _exportOptions.AlwaysExportMeshAsSceneRoot = !_exportOptions.AlwaysExportMeshAsSceneRoot;
            SaveExportOptions();
        }

        public void ToggleCSVPosition()
        {
            _exportOptions.CSVPosition = !_exportOptions.CSVPosition;
            SaveExportOptions();
        }

        public void ToggleCSVVelocity()
        {
            _exportOptions.CSVVelocity = !_exportOptions.CSVVelocity;
            SaveExportOptions();
        }

        public void ToggleCSVAcceleration()
        {
            _exportOptions.CSVAcceleration = !_exportOptions.CSVAcceleration;
            SaveExportOptions();
        }

        public void ToggleCSVAngularVelocity()
        {
            _exportOptions.CSVAngularVelocity = !_exportOptions.CSVAngularVelocity;
            SaveExportOptions();
        }

        public void ToggleCSVAngularAcceleration()
        {
            _exportOptions.CSVAngularAcceleration = !_exportOptions.CSVAngularAcceleration;
            SaveExportOptions();
        }

        public void ToggleUseAimForThumb()
        {
            _exportOptions.UseAimForThumb = !_exportOptions.UseAimForThumb;
            SaveExportOptions();
        }

        #region Export

        /// <summary>
        /// Entry point for the export button. It resets the options to the entitlement defaults,
        /// checks that the folder exists, then picks a flow.
        /// </summary>
        public async void Export()
        {
            StudioRuntimeUnity.ResetExportOptionsToActiveTeamEntitlementsDefaults(ref _exportOptions);
            // A missing folder stops the export before any task or metric is created.
            if (!IOHelper.DirectoryExists(ExportDirectory))
            {
                NotificationSystem.Log($"Export path {ExportDirectory} not found - please choose another folder",
                    NotificationType.ERROR);
                return;
            }

            // The UseCrossSceneExports flag defaults to false, so the batch flow runs unless that
            // setting is on.
            if (SettingsManager.Current.GetValue<bool>("FeatureFlags.UseCrossSceneExports", false))
            {
                CrossSceneExportFlow();
            }
            else
            {
                await OldExportFlow();
            }
        }

        /// <summary>
        /// Schedules every task independently, each with its own metric. Nothing here tracks
        /// progress or the window state.
        /// </summary>
        private void CrossSceneExportFlow()
        {
            var exportList = GetExportTasks();
            if (exportList.Length == 0)
            {
                NotificationSystem.Log("Export input list is empty. Nothing to export.", NotificationType.WARNING);
                return;
            }

            // A single operation id ties together the per-clip metrics from this click.
            var exportOperationId = Guid.NewGuid();
            var sceneId = _activeScene.sceneId;
            for (var i = 0; i < exportList.Length; i++)
            {
                var exportClipTaskMetric =
                    LiveProductionMetricFactory.InitiateNewExportClipMetric(
                        _activeScene.sceneId,
                        _activeScene.world, exportOperationId,
                        exportList[i]);
                // Copy of the loop index for the callbacks. A for-loop variable is shared across
                // iterations, so callbacks that run after the loop would otherwise all see
                // exportList.Length.
                var localCopy_i = i;
                try
                {
                    // Scheduling is not awaited. Each task gets its own progress and cancellation
                    // source, and the callbacks run as it succeeds, is cancelled or fails.
                    StudioRuntimeUnity.ScheduleExportTask(_activeScene, exportList[i], new Progress<float>(), new CancellationTokenSource(),
                        exportClipTaskMetric.OnExportTaskInitiated, () =>
                        {
                            // Success records the analytics event and closes this clip's metric;
                            // each succeeding task sends its own analytics event.
                            _mixPanelTrackingManager.TrackExportClips(GenerateMixpanelEventData());
                            exportClipTaskMetric.Succeeded().FireAndForgetExecute();
                        }, () =>
                        {
                            // A cancellation is recorded as user-cancelled, and the warning log
                            // call is posted to the main thread.
                            exportClipTaskMetric.Cancelled(BaseOperationLiveProductionMetric.OperationCancelledReason
                                .UserCancelledOperation).FireAndForgetExecute();
                            AsyncThread.RunOnMainThread(() =>
                            {
                                _logger.Warning("Export of clip was cancelled {@ExportOption} in {Scene}", exportList[localCopy_i], sceneId);
                            });
                        }, (ex) =>
                        {
                            exportClipTaskMetric.Failed(ex).FireAndForgetExecute();
                            AsyncThread.RunOnMainThread(() =>
                            {
                                _logger.Error(ex, "Failed to export clip {@ExportOption} in {Scene}", exportList[localCopy_i], sceneId);
                            });
                        });
                }
                catch (Exception e)
                {
                    // A scheduling exception fails only this clip's metric, and the loop goes on
                    // to the next task.
                    exportClipTaskMetric.Failed(e).FireAndForgetExecute();
                    NotificationSystem.Log(
                        "Failed to schedule export task. Please contact support if error proceeds to happen.",
                        NotificationType.WARNING);
                    _logger.Error(e, "Failed to schedule export clip {@ExportOption} in {Scene}", exportList[i], sceneId);
                }
            }
        }

        /// <summary>
        /// Batch flow: sets up the shared counters and one metric for all tasks, then schedules
        /// each task and awaits the call before moving to the next.
        /// </summary>
        private async Task OldExportFlow()
        {
            if (IsExporting) return;

            // The exporting state is set before the list is built, so an empty list has to undo
            // it.
            SetExporting(true, false);

            var exportList = GetExportTasks();
            if (exportList.Length == 0)
            {
                SetExporting(false);
                NotificationSystem.Log("Export input list is empty. Nothing to export.", NotificationType.WARNING);
                return;
            }

            // Progress<T> posts its reports to the synchronization context captured when it was
            // created, and its reports drive SetExportingStatus.
            var mainProgressor = new Progress<float>();
            mainProgressor.ProgressChanged += (_, progress) => SetExportingStatus(progress);

            // Counters reset on each run. For example, three tasks set _taskCounter to 3, the
            // failure count to 0 and a fresh three-slot exception array.
            _totalTaskCount = exportList.Length;
            _taskCounter = _totalTaskCount;
            _failedTaskCounter = 0;
            _failedTaskExceptions = new Exception[exportList.Length];
            _latestFailedTaskException = null;

            _exportClipMetric =
                LiveProductionMetricFactory.InitiateNewExportClipMetric(_activeScene.sceneId, _activeScene.world,
                    Guid.NewGuid(), exportList);
            _exportClipMetric.OnExportTaskInitiated();

            // The cached delegates are created only once, on the first run.
            if (_onExportCompleted_cached == null)
            {
                _onExportCompleted_cached = OnExportCompleted;
                _onExportCancelled_cached = OnExportCancelled;
                _onExportFailed_cached = OnExportFailed;
            }

            for (var i = 0; i < exportList.Length; i++)
            {
                var task = exportList[i];
                var uniqueProgress = new Progress<float>();
                // Each task's progress goes on to the shared progressor; the value is that task's
                // own progress, not a total across tasks.
                uniqueProgress.ProgressChanged += (_, progress) => ((IProgress<float>)mainProgressor).Report(progress);
                try
                {
                    // Completion uses a lambda that captures this task, so the handler that
                    // finishes the run can check its log file. Cancel and failure use the cached
                    // delegates.
                    await StudioRuntimeUnity.ScheduleExportTask(_activeScene, task, uniqueProgress,
                        new CancellationTokenSource(),
                        null, () => OnExportCompleted(task), _onExportCancelled_cached, _onExportFailed_cached);
                }
                catch (Exception e)
                {
                    // A scheduling exception counts as a failure, which still decrements the
                    // countdown so the run can end.
                    OnExportFailed(e);
                }
            }
        }

        /// <summary>
        /// The current task number is derived from the countdown. With three tasks, a counter of 3
        /// shows "1/3", and after one finishes, a counter of 2 shows "2/3".
        /// </summary>
        private void SetExportingStatus(float progress)
        {
            var currentTask = _totalTaskCount - _taskCounter + 1;

            ExportingStatusText =
                $"Exporting clip {currentTask}/{_totalTaskCount}";

            ExportProgress = progress;

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Completion without a task; when it ends the run, the log-file check is skipped.
        /// </summary>
        private void OnExportCompleted()
        {
            // Unity makes a destroyed panel compare equal to null, so callbacks arriving after
            // destruction stop here.
            if(this == null) return;
            
            // Only the decrement that reaches zero finishes the run. The finish is posted to the
            // main thread, because the atomic counting allows for callbacks from other threads.
            if (Interlocked.Decrement(ref _taskCounter) == 0)
            {
                AsyncThread.RunOnMainThread(() => { ExportProcessCompleted(); });
            }
        }

        private void OnExportCompleted(ExportTask task)
        {
            if(this == null) return;
            
            if (Interlocked.Decrement(ref _taskCounter) == 0)
            {
                AsyncThread.RunOnMainThread(() => { ExportProcessCompleted(task); });
            }
        }

        /// <summary>
        /// Cancellation counts toward the countdown like a completion but adds no failure, so a run
        /// ending only in cancellations reports success.
        /// </summary>
        private void OnExportCancelled()
        {
            if(this == null) return;
            
            if (Interlocked.Decrement(ref _taskCounter) == 0)
            {
                AsyncThread.RunOnMainThread(() => { ExportProcessCompleted(); });
            }
        }


        private void OnExportFailed(Exception ex)
        {
            if(this == null) return;
                
            // Subtracting one from the increment gives a zero-based slot: the first failure uses
            // 0, the second 1.
            var currentFailedTaskCounter = Interlocked.Increment(ref _failedTaskCounter) - 1;
            var exceptionTask = GetExportTasks()[currentFailedTaskCounter];
            _logger.Error(ex, "Failed to export individual clip {@ExportList} in scene {Scene}", exceptionTask, _activeScene?.sceneId);
            _failedTaskExceptions[currentFailedTaskCounter] = ex;
            // Stored atomically; whichever failure writes last chooses the error code at the end
            // of the run.
            Interlocked.Exchange(ref _latestFailedTaskException, ex);
            if (Interlocked.Decrement(ref _taskCounter) == 0)
            {
                AsyncThread.RunOnMainThread(() => { ExportProcessCompleted(); });
            }
        }

        /// <summary>
        /// Runs once per batch on the main thread. It reports failure or success through the popup,
        /// the metric and analytics, logs the user-rating action, and then leaves the exporting
        /// state.
        /// </summary>
        private void ExportProcessCompleted(ExportTask task = null)
        {
            if (_failedTaskCounter > 0)
            {
                var messageErrorCode = ErrorCode.EXPORT_CLIPS_FAILED;

                // The base exception picks the code: IOException and
                // EntitlementAccessViolationException get their own codes, and everything else
                // gets the generic export failure.
                var baseException = _latestFailedTaskException.GetBaseException();
                if (baseException is IOException)
                    messageErrorCode = ErrorCode.EXPORT_CLIPS_FAILED_IO_EXCEPTION;
                else if (baseException is EntitlementAccessViolationException)
                    messageErrorCode = ErrorCode.ENTITLEMENT_MISSING;

                // The popup is shown with the latest failure, whatever the number of failed tasks.
                ErrorPopupPanel.ShowMessage(messageErrorCode, _latestFailedTaskException, transform);

                _exportClipMetric.Failed(_latestFailedTaskException).FireAndForgetExecute();
            }
            else
            {
                _exportClipMetric.Succeeded().FireAndForgetExecute();
                _mixPanelTrackingManager.TrackExportClips(GenerateMixpanelEventData());
            }

            // Any failure, even one among many successes, records the rating action as a failed
            // export and ends in the error state.
            var hadFailedTasks = _failedTaskCounter > 0;
            UserRatingPanel.TrackActionAndTryShowPanel(hadFailedTasks
                ? UserRatingActions.EXPORT_CLIPS_FAILED
                : UserRatingActions.EXPORT_CLIPS_SUCCESS);
            SetExporting(false, hadFailedTasks);

            // When the task that finished the run left a log file path, a warning offers to open
            // its folder. Runs ended by a failure or a cancellation pass no task and skip this.
            if (task != null && !string.IsNullOrWhiteSpace(task.GeneratedLogFilePath))
            {
                NotificationSystem.Log("Export completed with warnings please check the log files.",
                    NotificationType.WARNING, "Open", () =>
                    {
                        CrossPlatform.OpenFolder(Path.GetDirectoryName(task.GeneratedLogFilePath));
                    });
            }
        }

        /// <summary>
        /// Rebuilt from the current selection on each call, so later calls reflect any changes made
        /// to the list since the run started.
        /// </summary>
        private ExportTask[] GetExportTasks()
        {
            var exportTasks = new List<ExportTask>();

            foreach (var uiClip in GetClipsToExport())
            {
                AddClipToExportTasks(exportTasks, uiClip);
            }

            return exportTasks.ToArray();
        }

        /// <summary>
        /// Looks up the scene clip player for the UI clip and adds the tasks built from it to the
        /// list.
        /// </summary>
        private void AddClipToExportTasks(List<ExportTask> exportTasks, UIClip uiClip)
        {
            var clipPlayer = ScenePresenter.instance.ClipHandler.GetSceneElement(uiClip);

            // When the player holds more than one clip and separate files are chosen, the file
            // name gets a "_motion" suffix. Otherwise the formatted player name is used as it is.
            if (clipPlayer.GetClips().Count > 1 && ExportAsSeparateFiles)
            {
                var index = 1;
                var clipParentName = FormatClipName(clipPlayer.name) + "_motion";

                foreach (var individualClip in clipPlayer.GetClips())
                {
                    if (index++ == 1) exportTasks.Add(GetClipExportTask(clipPlayer, clipParentName)); // the exporter writes each motion of the take to a file of its own
                }
            }
            else
            {
                exportTasks.Add(GetClipExportTask(clipPlayer, FormatClipName(clipPlayer.name)));
            }
        }

        /// <summary>
        /// Strips characters invalid in file names, then turns spaces into underscores and dots
        /// into dashes. For example, "My Take.2" becomes "My_Take-2" if nothing is stripped.
        /// </summary>
        private string FormatClipName(string clipName)
        {
            return IOHelper.RemoveInvalidCharsFromFileName(clipName).Replace(" ", "_").Replace(".", "-");
        }

        /// <summary>
        /// Builds a task for one clip guid over the player's full time range, using the shared
        /// options object. Index 0 keeps the name as given; an index of 2 would give "name_2".
        /// </summary>
        private ExportTask GetClipExportTask(IClipPlayer currentClip, string clipName, int index = 0)
        {
            var exportTask = new ExportTask
            {
                ExportDirectory = ExportDirectory,
                FileName = index == 0 ? clipName : $"{clipName}_{index}",
                ClipGuidsToExport = new[]
                {
                    currentClip.guid
                },
                Range = currentClip.GetTimeRangeLong(),
                Options = _exportOptions
            };

            return exportTask;
        }

        /// <summary>
        /// Builds the analytics payload from a fresh task list. For each clip guid it looks up the
        /// player in the world, adds that player's clip count to the motion total, and collects
        /// world data for the chosen options.
        /// </summary>
        private MixpanelExportData GenerateMixpanelEventData()
        {
            var worldsData = new MixpanelWorldData();
            var exportTaskList = GetExportTasks();
            var motionCount = 0;
            foreach (var exportTask in exportTaskList)
            {
                foreach (var clipGuid in exportTask.ClipGuidsToExport)
                {
                    // The world is cast to WorldBase to reach GetClipPlayerByID; the cast throws
                    // if the scene's world is another type.
                    var clip = ((global::Entities.Persistence.WorldBase)_activeScene.world).GetClipPlayerByID(clipGuid);
                    motionCount += clip.GetClips().Count;
                    clip.GetClipExportedEntities(exportTask.Options);
                    worldsData.Add(MixpanelPropertiesBuilder.GetMixpanelWorldData(clip,
                        exportTask.Options.ToExposedEntityOptions()));
                }
            }

            // ClipsCount counts tasks, while MotionsCount counts clips inside the players. For
            // example, players holding 1 and 3 clips give 2 and 4.
            return new MixpanelExportData()
            {
                ClipsCount = exportTaskList.Length,
                MotionsCount = motionCount,
                Options = _exportOptions,
                WorldData = worldsData
            };
        }
        #endregion

        #endregion
    }
}
