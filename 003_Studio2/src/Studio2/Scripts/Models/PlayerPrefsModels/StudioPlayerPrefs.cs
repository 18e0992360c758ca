/*
 * Keeps the Studio's per-machine preferences in one object that is read from and written to a
 * single indented JSON file in the persistent data folder. LoadFromFile builds the instance, and
 * every mutator then calls Save, so each change is written to disk at once. Most nested option
 * classes save through the static StudioRuntimeUnity.playerPrefs rather than through a reference
 * to their owner, so they expect that field to hold this loaded instance. A separate
 * MixpanelWorldData class adds up per-world actor and device counts and turns them into an
 * analytics property dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel;
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using DeviceLibrary.Models;
using EntitiesExporters.Export;
using EntitiesExporters.Importers.FBX;
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;
using Serilog;
using Studio.LiveStreamFrames.Structs;
using StudioRuntimes.LiveStreaming;
using UnityEngine;

namespace Studio2.Scripts.Managers
{
	/// <summary>
	/// Has no serialization attributes: it is a running tally that is combined with Add and read
	/// with ToMixpanelFormat or ToString.
	/// </summary>
	public class MixpanelWorldData
	{
		public int ActorsCount;
		public int CharactersCount;
		public int CoilActorsCount;
		public Dictionary<string, int> DeviceCount = new Dictionary<string, int>();
		public Dictionary<string, int> DeviceTypeCount = new Dictionary<string, int>();

		/// <summary>
		/// Adds the three scalar counts and folds both dictionaries of the other instance into this
		/// one, so several worlds can be merged into one total.
		/// </summary>
		public void Add(MixpanelWorldData data)
		{
			ActorsCount += data.ActorsCount;
			CharactersCount += data.CharactersCount;
			CoilActorsCount += data.CoilActorsCount;
			MixpanelPropertiesBuilder.MergeIntDictionaries(DeviceCount, data.DeviceCount);
			MixpanelPropertiesBuilder.MergeIntDictionaries(DeviceTypeCount, data.DeviceTypeCount);
		}

		/// <summary>
		/// The dictionaries are placed into the result as the same objects, so a later Add to this
		/// instance also changes what an earlier result holds.
		/// </summary>
		public Dictionary<string, object> ToMixpanelFormat()
		{
			return new Dictionary<string, object>
			{
				{ "actors", ActorsCount },
				{ "coil_actors", CoilActorsCount },
				{ "characters", CharactersCount },
				{ "device_count", DeviceCount },
				{ "device_type_count", DeviceTypeCount }
			};
		}

		public override string ToString()
		{
			return $"Actors: {ActorsCount}\n" +
			       $"Coil Actors: {CoilActorsCount}\n" +
			       $"Characters: {CharactersCount}\n" +
			       MixpanelPropertiesBuilder.IntDictionaryToString(DeviceCount) +
			       MixpanelPropertiesBuilder.IntDictionaryToString(DeviceTypeCount);
		}
	}

	[Serializable]
	public class StudioPlayerPrefs
	{
		private const string PERSISTENT_FILE_NAME = "StudioPlayerPrefs.dat";

		/// <summary>
		/// Only this DTO carries the settings to disk: studioSettingsOptions is ignored by JSON, so
		/// Save has to copy it into the DTO before it serializes.
		/// </summary>
		[JsonProperty]
		private StudioSettingsOptionsDTO studioSettingsOptionsDto = new StudioSettingsOptionsDTO();

		[JsonIgnore]
		public StudioSettingsOptions studioSettingsOptions = new StudioSettingsOptions();

		public FbxImporterOptions fbxImporterOptions = new FbxImporterOptions();

		/// <summary>
		/// The private setter is used by UpdateExportOptions and by Newtonsoft when it fills the
		/// object from the file.
		/// </summary>
		[JsonProperty("exportOptions")]
		public ExportOptions ExportOptions { get; private set; } = new ExportOptions();

		[JsonProperty("exportDirectory")]
		public string ExportDirectory { get; private set; } = string.Empty;

		public string CustomRecordedClipName;

		[HideInInspector]
		public readonly Entities.Abstractions.Generics.EventList<LiveStreamingItem> liveForwardItems = new Entities.Abstractions.Generics.EventList<LiveStreamingItem>();

		public LiveForwarderOptions LiveForwarderOptions = new LiveForwarderOptions();

		public DashboardSortingOptions dashboardSortingOptions = new DashboardSortingOptions();

		[JsonProperty("dashboardLayoutOptions")]
		public DashboardLayoutOptions DashboardLayoutOptions { get; } = new DashboardLayoutOptions();

		public EventVariable<bool> showOwnScenesOnly = new EventVariable<bool>(false);

		public Dictionary<TeamId, ProjectId> lastSelectedProjectIdByTeamId = new Dictionary<TeamId, ProjectId>();

		public EventVariable<bool> isFootLockGizmosShown = new EventVariable<bool>(true);

		public EventVariable<bool> showCalibrationTutorialVideo = new EventVariable<bool>(true);

		public EventVariable<SceneViewRightPanelTabsEnum> sceneViewSelectedRightPanelTab = new EventVariable<SceneViewRightPanelTabsEnum>(SceneViewRightPanelTabsEnum.Details);

		public bool ShowOnboardingContent = true;
		public bool hasOfflineInformationBeenShown;

		public List<UserId> firstTimeLoggedUsers = new List<UserId>();

		public StudioOnboardingState StudioOnboarding = new StudioOnboardingState();

		[JsonProperty("studioRatingOptions")]
		public StudioRatingOptions studioRatingOptions = new StudioRatingOptions();

		[JsonProperty("studioVersionChecks")]
		public StudioVersionChecks StudioVersionChecks = new StudioVersionChecks();

		/// <summary>
		/// Holds one check per glove name; entries are created on demand by
		/// RegisterLatestKnownSmartgloveFirmware.
		/// </summary>
		[JsonProperty("smartgloveFirmwareChecks")]
		private Dictionary<string, SmartgloveFirmwareCheck> _smartgloveFirmwareChecks = new Dictionary<string, SmartgloveFirmwareCheck>();

		public CoilFirmwareCheck CoilFirmwareCheck = new CoilFirmwareCheck();

		public CoilProResidualVolume CoilProResidualVolumeState = new CoilProResidualVolume();

		public bool golemFirstTimeConnectedShown;
		public bool HasDetectedCoilPro;

		public bool IsHandsSmoothingEnabled = true;

		public bool isGodModeEnabled;

		public Dictionary<CollapsibleSections, bool> CollapsibleSections = new Dictionary<CollapsibleSections, bool>();

		public event EventHandler<ExportOptions> onExportOptionsUpdated;

		/// <summary>
		/// True when any first-run flag, logged user or onboarding value differs from its reset
		/// state, which is what ResetOnboardingValues restores.
		/// </summary>
		public bool IsAnyOnboardingValueSet =>
			golemFirstTimeConnectedShown || HasDetectedCoilPro || firstTimeLoggedUsers.Count > 0 ||
			StudioOnboarding.HasOnboardingValues();

		/// <summary>
		/// Rebuilt on each access from StudioRuntimeUnity.persistentDataPath, so load, save and
		/// delete all use the same path.
		/// </summary>
		private static string s_fullFileName =>
			Path.Combine(StudioRuntimeUnity.persistentDataPath, PERSISTENT_FILE_NAME);

		/// <summary>
		/// Returns null for a glove name that has never been registered, so callers must handle a
		/// missing check.
		/// </summary>
		public SmartgloveFirmwareCheck GetSmartgloveFirmwareCheck(string name)
		{
			if (!_smartgloveFirmwareChecks.TryGetValue(name, out var firmwareCheck))
				return null;

			return firmwareCheck;
		}

		/// <summary>
		/// Creates and stores an empty check the first time a name is seen, then records the
		/// version on it; that record also saves the whole file.
		/// </summary>
		public void RegisterLatestKnownSmartgloveFirmware(string name, FirmwareVersion firmwareVersion)
		{
			if (!_smartgloveFirmwareChecks.TryGetValue(name, out var firmwareCheck))
			{
				firmwareCheck = new SmartgloveFirmwareCheck();
				_smartgloveFirmwareChecks.Add(name, firmwareCheck);
			}

			firmwareCheck.RegisterLatestKnownFirmware(firmwareVersion);
		}

		/// <summary>
		/// When the file is missing or cannot be parsed, a fresh instance with default values is
		/// used, and a parse failure is reported through the error popup instead of being thrown.
		/// </summary>
		public static StudioPlayerPrefs LoadFromFile(Serilog.ILogger logger)
		{
			logger.ForContext<StudioPlayerPrefs>();

			StudioPlayerPrefs playerPrefs = null;
			if (File.Exists(s_fullFileName))
			{
				try
				{
					playerPrefs = JsonConvert.DeserializeObject<StudioPlayerPrefs>(File.ReadAllText(s_fullFileName));
				}
				catch (Exception exception)
				{
					UI.MessageBox.ErrorPopupPanel.AddAwakeException(UI.MessageBox.ErrorCode.PLAYER_PREFS_DESERIALIZATION_FAILED, exception);
				}
			}

			if (playerPrefs == null)
				playerPrefs = new StudioPlayerPrefs();

			// The runtime settings are rebuilt from the DTO that was just read, and their Save
			// callback points back to this instance so changes made there reach the file.
			playerPrefs.studioSettingsOptions = new StudioSettingsOptions(playerPrefs.studioSettingsOptionsDto)
			{
				Save = () => playerPrefs.Save()
			};

			// Writes at once, so a first run creates the file and a file that failed to parse is
			// overwritten with defaults.
			playerPrefs.Save();
			return playerPrefs;
		}

		/// <summary>
		/// Meant to run after loading: it fills live-streaming targets that are missing, settings
		/// defaults and the first coil firmware, and re-validates the stored export directory.
		/// </summary>
		public void SetMissingDefaultValues(FirmwareVersion smartgloveFirmwareVersion,
			FirmwareVersion coilFirmwareVersion)
		{
			SetDefaultLiveForwardItems();

			studioSettingsOptions.InitializeDefaultValues();

			CoilFirmwareCheck.InitializeIfEmpty(coilFirmwareVersion);

			SetExportDirectory(ExportDirectory);

			Save();
		}

		/// <summary>
		/// The DTO must be refreshed first, or settings changed since the last save would be lost,
		/// because the runtime settings object is not serialized itself.
		/// </summary>
		public void Save()
		{
			studioSettingsOptionsDto.UpdateDto(studioSettingsOptions);

			var serializeObject = JsonConvert.SerializeObject(this, new JsonSerializerSettings
			{
				Formatting = Formatting.Indented,
			});

			// Creates the persistent data folder if needed, since File.WriteAllText does not
			// create missing folders.
			new FileInfo(s_fullFileName)?.Directory?.Create();
			File.WriteAllText(s_fullFileName, serializeObject);
		}

		/// <summary>
		/// Removes only the file; instances already in memory keep their values and write the file
		/// again on their next Save.
		/// </summary>
		public static void DeleteAll()
		{
			Entities.Abstractions.Helper.IO.IOHelper.DeleteFile(s_fullFileName);
		}

		#region Live Streaming

		/// <summary>
		/// Adds one item with a single default connection for each LiveStreamingTarget value that
		/// has no item yet; items loaded from the file are left unchanged, so only new enum values
		/// receive defaults.
		/// </summary>
		private void SetDefaultLiveForwardItems()
		{
			foreach (LiveStreamingTarget target in Enum.GetValues(typeof(LiveStreamingTarget)))
			{
				if (liveForwardItems.FirstOrDefault(x => x.target == target) == null)
				{
					LiveStreamingItem item = new LiveStreamingItem { target = target };
					item.liveStreamingConnectionItems.Add(LiveStreamingConnectionItem.CreateDefaultItemFor(target));

					liveForwardItems.Add(item);
				}
			}
		}

		#endregion

		#region UI Panels saved states

		/// <summary>
		/// A section that has no stored state reads as true first, so its first toggle stores
		/// false; this takes two saves, one in the read and one here.
		/// </summary>
		public bool ToggleCollapsibleSection(CollapsibleSections section)
		{
			var state = !GetCollapsibleSectionState(section);
			CollapsibleSections[section] = state;
			Save();

			return state;
		}

		/// <summary>
		/// Saves even when the stored state already matches the given one.
		/// </summary>
		public void SetCollapsibleSectionState(CollapsibleSections section, bool state)
		{
			if (!CollapsibleSections.ContainsKey(section))
				CollapsibleSections.Add(section, state);
			else
				CollapsibleSections[section] = state;

			Save();
		}

		/// <summary>
		/// Reading can write: a section that is missing is stored with defaultValue and saved, so
		/// the first default passed for a section sticks after that.
		/// </summary>
		public bool GetCollapsibleSectionState(CollapsibleSections section, bool defaultValue = true)
		{
			if (!CollapsibleSections.ContainsKey(section))
			{
				CollapsibleSections.Add(section, defaultValue);
				Save();
			}

			return CollapsibleSections[section];
		}

		#endregion

		#region Onboarding

		public void ResetOnboardingValues()
		{
			golemFirstTimeConnectedShown = false;
			HasDetectedCoilPro = false;
			firstTimeLoggedUsers.Clear();
			StudioOnboarding.ResetOnboardingValues(false);
			Save();
		}

		#endregion

		#region Exports

		/// <summary>
		/// Saves before raising the event, so listeners see options that are already on disk.
		/// </summary>
		public void UpdateExportOptions(ExportOptions options)
		{
			ExportOptions = options;
			Save();
			onExportOptionsUpdated?.Invoke(this, ExportOptions);
		}

		/// <summary>
		/// A cancelled or blank selection leaves the current directory unchanged.
		/// </summary>
		public void SelectExportDirectory(string currentDir)
		{
			var dir = Jalvorix.CrossPlatform.SelectDirectory(currentDir);
			if (!string.IsNullOrWhiteSpace(dir))
				SetExportDirectory(dir);
		}

		/// <summary>
		/// A folder that fails validation is replaced by the default export folder, so
		/// ExportDirectory holds either a valid folder or the default.
		/// </summary>
		public void SetExportDirectory(string exportDir)
		{
			ExportDirectory = Utilities.ExportUtilities.IsValidExportFolder(exportDir)
				? exportDir
				: Utilities.ExportUtilities.GetDefaultExportFolder();
			Save();
		}
		#endregion
	}

	[Serializable]
	public class StudioVersionChecks
	{
		[JsonProperty("lastVersionSkipped")]
		public Version LastVersionSkipped { get; private set; }

		[JsonProperty("lastHighlightedVersion")]
		public Version LastVersionOpened { get; private set; }

		[JsonIgnore]
		public bool ShouldDisplayWhatsNew { get; set; }

		[JsonIgnore]
		public Version LastMajorVersionOpened { get; private set; } = new Version(0, 0, 0);

		/// <summary>
		/// Versions at or below the last opened one are ignored; if nothing was opened yet,
		/// System.Version counts any version as greater than null.
		/// </summary>
		public void SkipVersion(Version versionSkipped)
		{
			if (versionSkipped <= LastVersionOpened)
				return;

			LastVersionSkipped = versionSkipped;
			StudioRuntimeUnity.playerPrefs.Save();
		}

		/// <summary>
		/// A skip covers that version and all earlier ones, so skipping 2.1.0 also hides 2.0.5.
		/// </summary>
		public bool WasVersionSkipped(Version versionToCheck)
		{
			if (LastVersionSkipped == null)
				return false;
			return versionToCheck <= LastVersionSkipped;
		}

		public void SetOpenedVersion(Version versionOpened)
		{
			if (versionOpened <= LastVersionOpened)
				return;

			// ToString on a null LastVersionOpened gives null, so the very first recorded version
			// always counts as new.
			if (string.IsNullOrEmpty(LastVersionOpened?.ToString()) ||
			    versionOpened.Major > LastVersionOpened.Major ||
			    versionOpened.Major == LastVersionOpened.Major && versionOpened.Minor > LastVersionOpened.Minor ||
			    versionOpened.Major == LastVersionOpened.Major && versionOpened.Minor == LastVersionOpened.Minor &&
			    versionOpened.Build > LastVersionOpened.Build)
			{
				ShouldDisplayWhatsNew = true;
				LastMajorVersionOpened = new Version(LastVersionOpened?.Major ?? 0, LastVersionOpened?.Minor ?? 0,
					LastVersionOpened?.Build ?? 0);
				StudioRuntimeUnity.playerPrefs.studioRatingOptions.ClearActionsAndCooldown();
			}

			LastVersionOpened = versionOpened;
			StudioRuntimeUnity.playerPrefs.Save();
		}
	}

	[Serializable]
	public class DashboardLayoutOptions
	{
		/// <summary>
		/// Returned by GetLayout for any panel that has no stored layout.
		/// </summary>
		private const ViewLayoutType DEFAULT_LAYOUT = ViewLayoutType.Grid;
		
		[JsonProperty]
		private readonly Dictionary<DashboardPanelsEnum, ViewLayoutType> _dashboardLayoutOptions = new Dictionary<DashboardPanelsEnum, ViewLayoutType>();

		public ViewLayoutType GetLayout(DashboardPanelsEnum panel) 
		{
			if(!_dashboardLayoutOptions.TryGetValue(panel, out var layout))
				return DEFAULT_LAYOUT;
			return layout;
		}

		/// <summary>
		/// Leaves the file untouched when the layout is unchanged, to avoid writing on every
		/// redundant call.
		/// </summary>
		public void SetLayout(DashboardPanelsEnum panel, ViewLayoutType layout)
		{
			if (_dashboardLayoutOptions.ContainsKey(panel) && _dashboardLayoutOptions[panel] == layout)
				return;
			
			_dashboardLayoutOptions[panel] = layout;
			StudioRuntimeUnity.playerPrefs.Save();
		}
	}

	[Serializable]
	public class DashboardSortingOptions
	{
		[JsonProperty]
		readonly Dictionary<DashboardPanelsEnum, Views.DashboardView.UI.SortingOption> dashboardSortingOptions;

		/// <summary>
		/// Starts five panels with a descending-flagged sort, by last modified date for project
		/// panels and by created date for the two libraries.
		/// </summary>
		public DashboardSortingOptions()
		{
			dashboardSortingOptions = new Dictionary<DashboardPanelsEnum, Views.DashboardView.UI.SortingOption>
			{
				{DashboardPanelsEnum.Projects, new Views.DashboardView.UI.SortingOption(Views.DashboardView.UI.SortingTypes.ByLastModifiedDate, true)},
				{DashboardPanelsEnum.SingleProject, new Views.DashboardView.UI.SortingOption(Views.DashboardView.UI.SortingTypes.ByLastModifiedDate, true)},
				{DashboardPanelsEnum.Samples, new Views.DashboardView.UI.SortingOption(Views.DashboardView.UI.SortingTypes.ByLastModifiedDate, true)},
				{DashboardPanelsEnum.MotionLibrary, new Views.DashboardView.UI.SortingOption(Views.DashboardView.UI.SortingTypes.ByCreatedDate, true)},
				{DashboardPanelsEnum.TeamLibrary, new Views.DashboardView.UI.SortingOption(Views.DashboardView.UI.SortingTypes.ByCreatedDate, true)}
			};
		}

		/// <summary>
		/// A panel that has no option gets ByLastModifiedDate with the true flag, which is stored
		/// in memory but not saved until SaveSortingOption runs.
		/// </summary>
		public Views.DashboardView.UI.SortingOption GetSortingOption(DashboardPanelsEnum panel)
		{
			if (dashboardSortingOptions.TryGetValue(panel, out var option))
				return option;

			var result = new Views.DashboardView.UI.SortingOption(Views.DashboardView.UI.SortingTypes.ByLastModifiedDate, true);
			dashboardSortingOptions.Add(panel, result);
			return result;
		}

		public void SaveSortingOption(DashboardPanelsEnum panel, Views.DashboardView.UI.SortingOption option)
		{
			if (dashboardSortingOptions.ContainsKey(panel))
				dashboardSortingOptions[panel] = option;
			else
				dashboardSortingOptions.Add(panel, option);

			StudioRuntimeUnity.playerPrefs.Save();
		}
	}

	[Serializable]
	public class CoilProResidualVolume
	{
		[JsonProperty("isVisible")]
		public bool IsVisible { get; private set; }

		[JsonProperty("drawType")]
		public Entities.Helper.VolumeDrawType DrawType { get; private set; }

		/// <summary>
		/// Used until UpdateFromCoilPro copies a value from a device.
		/// </summary>
		[JsonProperty("threshold")]
		public float Threshold { get; private set; } = 0.1f;

		/// <summary>
		/// Copies the threshold, visibility and draw type from the device and saves once only if at
		/// least one of them changed; the return value tells the caller whether anything was
		/// updated.
		/// </summary>
		public bool UpdateFromCoilPro(Entities.Components.LiveInput.CoilProComponent coilPro)
		{
			bool hasValueChanged = false;
			if (Threshold != coilPro.ResidualVolumeThreshold)
			{
				Threshold = coilPro.ResidualVolumeThreshold;
				hasValueChanged = true;
			}

			if (IsVisible != coilPro.IsResidualVolumeVisible)
			{
				IsVisible = coilPro.IsResidualVolumeVisible;
				hasValueChanged = true;
			}

			if (DrawType != coilPro.ResidualVolumeDrawType)
			{
				DrawType = coilPro.ResidualVolumeDrawType;
				hasValueChanged = true;
			}

			if (hasValueChanged)
				StudioRuntimeUnity.playerPrefs.Save();

			return hasValueChanged;
		}

		/// <summary>
		/// Pushes the stored values back onto a component, for instance one that was just
		/// connected, without saving.
		/// </summary>
		public void ApplyValuesToCoilPro(Entities.Components.LiveInput.CoilProComponent coilPro)
		{
			coilPro.ResidualVolumeThreshold = this.Threshold;
			coilPro.IsResidualVolumeVisible = this.IsVisible;
			coilPro.ResidualVolumeDrawType = this.DrawType;
		}
	}

	public class SmartgloveFirmwareCheck
	{
		/// <summary>
		/// Zero marks that no firmware has been recorded yet, which InitializeIfEmpty uses.
		/// </summary>
		[JsonProperty]
		private uint _latestKnownFirmwareUInt;

		/// <summary>
		/// Overwrites the stored version with no comparison, so a lower version replaces a higher
		/// one, unlike CoilFirmwareCheck.
		/// </summary>
		public void RegisterLatestKnownFirmware(FirmwareVersion firmwareVersion)
		{
			_latestKnownFirmwareUInt = firmwareVersion.Value;
			StudioRuntimeUnity.playerPrefs.Save();
		}

		/// <summary>
		/// True only when the given version is strictly greater than the stored one.
		/// </summary>
		public bool IsNewerFirmware(FirmwareVersion firmwareVersion)
		{
			return new FirmwareVersion(_latestKnownFirmwareUInt) < firmwareVersion;
		}

		public void InitializeIfEmpty(FirmwareVersion firmwareVersion)
		{
			if (_latestKnownFirmwareUInt == 0)
			{
				RegisterLatestKnownFirmware(firmwareVersion);
			}
		}
	}

	[Serializable]
	public class CoilFirmwareCheck
	{
		[JsonProperty]
		private uint _latestKnownFirmwareUInt;

		public void RegisterLatestKnownFirmware(FirmwareVersion firmwareVersion)
		{
			// Only ever raises the stored version: an equal or older version leaves it and the
			// file unchanged.
			if (firmwareVersion > new FirmwareVersion(_latestKnownFirmwareUInt))
			{
				_latestKnownFirmwareUInt = firmwareVersion.Value;
				StudioRuntimeUnity.playerPrefs.Save();
			}
		}

		public bool IsNewerFirmware(FirmwareVersion firmwareVersion)
		{
			return new FirmwareVersion(_latestKnownFirmwareUInt) < firmwareVersion;
		}

		/// <summary>
		/// Records a version only while nothing is stored, so a version recorded earlier is not
		/// replaced at startup.
		/// </summary>
		public void InitializeIfEmpty(FirmwareVersion firmwareVersion)
		{
			if (_latestKnownFirmwareUInt == 0)
			{
				RegisterLatestKnownFirmware(firmwareVersion);
			}
		}
	}

	[Serializable]
	public class StudioRatingOptions
	{
		/// <summary>
		/// The panel becomes eligible after 10 core actions or 50 tracked actions; core actions
		/// count toward both totals.
		/// </summary>
		private const int CORE_ACTIONS_THRESHOLD = 10;
		private const int TRACKED_ACTIONS_THRESHOLD = 50;
		private const int COOLDOWN_DAYS = 30;

		private static readonly TimeSpan s_cooldownTimespan = TimeSpan.FromDays(COOLDOWN_DAYS);

		/// <summary>
		/// The default DateTime is far in the past, so a new or cleared instance is never on
		/// cooldown.
		/// </summary>
		[JsonProperty]
		private DateTime _lastShownDateTime;

		[JsonProperty]
		private int _coreActionsPerformed;

		[JsonProperty]
		private int _trackedActionsPerformed;

		/// <summary>
		/// Needs both the cooldown to have passed and enough actions.
		/// </summary>
		public bool ShouldShowRatingPanel()
		{
			return !HasCooldown() && HasPerformedSufficientActions();
		}

		private bool HasCooldown()
		{
			// Uses local DateTime.Now, the same clock RegisterShown stores, so the 30-day window
			// is measured in local time.
			return DateTime.Now - _lastShownDateTime < s_cooldownTimespan;
		}

		private bool HasPerformedSufficientActions()
		{
			return _coreActionsPerformed >= CORE_ACTIONS_THRESHOLD || _trackedActionsPerformed >= TRACKED_ACTIONS_THRESHOLD;
		}

		/// <summary>
		/// Starts a new 30-day cooldown and clears both counters, so 10 core or 50 tracked actions
		/// are needed again.
		/// </summary>
		public void RegisterShown()
		{
			_lastShownDateTime = DateTime.Now;
			_coreActionsPerformed = 0;
			_trackedActionsPerformed = 0;
			StudioRuntimeUnity.playerPrefs.Save();
		}

		/// <summary>
		/// Writes the file on each call, because every action is saved one by one.
		/// </summary>
		public void RegisterAction(bool isCoreAction = false)
		{
			_trackedActionsPerformed++;

			if (isCoreAction)
				_coreActionsPerformed++;

			StudioRuntimeUnity.playerPrefs.Save();
		}

		/// <summary>
		/// Clears both counters and the cooldown; SetOpenedVersion calls it when a newer version is
		/// opened.
		/// </summary>
		public void ClearActionsAndCooldown()
		{
			_lastShownDateTime = new DateTime();
			_coreActionsPerformed = 0;
			_trackedActionsPerformed = 0;
			StudioRuntimeUnity.playerPrefs.Save();
		}
	}
}
