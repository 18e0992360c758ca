/*
 * Holds the icon sprites the UI looks up, grouped in a serialized config of maps keyed by enum,
 * bool or string values. A scene instance registers itself statically in Awake so other code can
 * reach the config through Config, which stays null until then; a later instance replaces an
 * earlier one. Awake also builds a shared placeholder sprite. The nested serializable classes only
 * group sprites for editing in the inspector and carry no behaviour.
 */
using System;
using UnityEngine;
using DeviceLibrary;
using Entities.Helper.Enums;
using Entities.Persistence.Notifications;
using Studio.LiveStreamFrames.Structs;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models.DataClasses;
using StudioRuntimes.Managers;
using StudioRuntimes.JalvorixDevices;
using StudioRuntimes.Syncing;
using StudioRuntimes.Utilities;
using Debug = UnityEngine.Debug;
using WifiSignalStrengthType = DeviceLibrary.Models.WifiSignalStrengthType;
using StudioRuntimes.Presets; 
using Assets.Studio2.Scripts.Managers;

public class StudioIconManager : MonoBehaviour
{
    private static StudioIconManager s_instance;

    [SerializeField]
    private StudioIconManagerConfig _config;
    /// <summary>
    /// Null-conditional access yields null before any instance has awoken, so readers should expect
    /// null during early startup.
    /// </summary>
    public static StudioIconManagerConfig Config => s_instance?._config;

    private void Awake()
    {
        // Assigned first because the next statement reaches the config through the static Config
        // property, which reads this field.
        s_instance = this;

        //Can't create a static ref to Sprite. Created once at start
        Config.defaultSprite = Sprite.Create(Texture2D.blackTexture, Rect.zero, Vector2.zero);
    }

    [Serializable]
    public class StudioIconManagerConfig
    {
        /// <summary>
        /// Hidden from the inspector since Awake replaces it at runtime with a zero-sized sprite
        /// over Unity's built-in black texture.
        /// </summary>
        [HideInInspector]
        public Sprite defaultSprite;

        public GeneralIcons generalIcons = new GeneralIcons();
        public SerializedDictionary<NotificationType, Sprite> statusIcons = new SerializedDictionary<NotificationType, Sprite>();
        public SerializedDictionary<MouseCursorState, Sprite> mouseCursorIcons = new SerializedDictionary<MouseCursorState, Sprite>();
        public SerializedDictionary<FixedCameraViews, Sprite> standardCameraViewsIcons = new SerializedDictionary<FixedCameraViews, Sprite>();
        public SerializedDictionary<CalibrationTypes, Sprite> calibrationIcons = new SerializedDictionary<CalibrationTypes, Sprite>();
        public SerializedDictionary<SceneElementType, Sprite> SceneEntryTypes = new SerializedDictionary<SceneElementType, Sprite>();
        /// <summary>
        /// A bool key limits this map to two sprites, one per state; what true and false mean is
        /// decided by the code doing the lookup.
        /// </summary>
        public SerializedDictionary<bool, Sprite> folderIcons = new SerializedDictionary<bool, Sprite>();
        public SerializedDictionary<EntityVisibilityState, Sprite> visibilityIcons = new SerializedDictionary<EntityVisibilityState, Sprite>();
        public SerializedDictionary<LibraryAssetType, Sprite> libraryAssetType = new SerializedDictionary<LibraryAssetType, Sprite>();
        /// <summary>
        /// Keyed by arbitrary strings, so a lookup finds a sprite only when the caller passes the
        /// same string that was entered for it in the inspector.
        /// </summary>
        public SerializedDictionary<string, Sprite> detailsPanelContainerTypes = new SerializedDictionary<string, Sprite>();
        /// <summary>
        /// Uses the same two-entry bool scheme as folderIcons.
        /// </summary>
        public SerializedDictionary<bool, Sprite> playbackButtons = new SerializedDictionary<bool, Sprite>();
        public SerializedDictionary<SyncStatus, Sprite> connectionStatusIcons = new SerializedDictionary<SyncStatus, Sprite>();
        public SerializedDictionary<SyncItemStatus, Sprite> syncItemStatusIcons = new SerializedDictionary<SyncItemStatus, Sprite>();
        public SerializedDictionary<StudioPresetType, Sprite> PresetTypeIcons = new SerializedDictionary<StudioPresetType, Sprite>();
        public LivestreamingIcons liveStreamingIcons = new LivestreamingIcons();
        public DeviceIcons deviceIcons = new DeviceIcons();

        /// <summary>
        /// Extra-small, small and large sprites sit in separate maps for both device types and
        /// specific devices; nothing here falls back from one size to another when an entry is
        /// missing.
        /// </summary>
        [Serializable]
        public class DeviceIcons
        {
            public SerializedDictionary<InputDeviceTypes, Sprite> inputDeviceTypeIconsExtraSmall = new SerializedDictionary<InputDeviceTypes, Sprite>();
            public SerializedDictionary<InputDeviceTypes, Sprite> inputDeviceTypeIconsSmall = new SerializedDictionary<InputDeviceTypes, Sprite>();
            public SerializedDictionary<InputDeviceTypes, Sprite> inputDeviceTypeIconsLarge = new SerializedDictionary<InputDeviceTypes, Sprite>();
            public SerializedDictionary<InputDevices, Sprite> inputDeviceIconsExtraSmall = new SerializedDictionary<InputDevices, Sprite>();
            public SerializedDictionary<InputDevices, Sprite> inputDeviceIconsSmall = new SerializedDictionary<InputDevices, Sprite>();
            public SerializedDictionary<InputDevices, Sprite> inputDeviceIconsLarge = new SerializedDictionary<InputDevices, Sprite>();
            public SerializedDictionary<ConnectionType, Sprite> connectionTypeIcons = new SerializedDictionary<ConnectionType, Sprite>();
            public SerializedDictionary<WifiSignalStrengthType, Sprite> signalStrengthIcons = new SerializedDictionary<WifiSignalStrengthType, Sprite>();
            /// <summary>
            /// Holds two entries at most, one for paired and one for unpaired.
            /// </summary>
            public SerializedDictionary<bool, Sprite> pairedStateIcons = new SerializedDictionary<bool, Sprite>();
        }

        [Serializable]
        public class LivestreamingIcons
        {
            public SerializedDictionary<LiveStreamingTarget, Sprite> livestreamingPlugins = new SerializedDictionary<LiveStreamingTarget, Sprite>();
        }

        [Serializable]
        public class GeneralIcons
        {
            public GenericIcons genericIcons = new GenericIcons();
            public CRUDIcons CRUDIcons = new CRUDIcons();
            public InputIcons inputIcons = new InputIcons();
        }

        /// <summary>
        /// Each action has a single sprite slot; a slot left unassigned in the inspector is null at
        /// runtime.
        /// </summary>
        [Serializable]
        public class CRUDIcons
        {
            public Sprite Create;
            public Sprite Apply;
            public Sprite Update;
            public Sprite Edit;
            public Sprite Delete;
        }

        [Serializable]
        public class InputIcons
        {
            public TogglePasswordVisibilityIcons togglePasswordVisibilityIcons = new TogglePasswordVisibilityIcons();
        }

        /// <summary>
        /// Holds the pair of sprites swapped by a password visibility toggle.
        /// </summary>
        [Serializable]
        public class TogglePasswordVisibilityIcons
        {
            public Sprite visibleImage;
            public Sprite hiddenImage;
        }

        [Serializable]
        public class GenericIcons
        {
            public Sprite transparent;
            public Sprite User;
        }
    }
}
