/*
 * Keeps one scene-wide instance whose serialized config (shared UI state values), texture cache
 * and UI context manager are reached through static properties. Awake publishes that instance, so
 * before it runs those properties return null and member access through them throws. Each frame
 * Update checks whether the pointer is over the 3D viewport and whether the window size has
 * settled, and writes the results into config. Static helpers cache avatars, promo tiles, release
 * images and scene thumbnails as textures, downloading through services stored by Initialize;
 * OnDestroy destroys most of those textures. Static events let other components request camera,
 * calibration and profile actions, each raised with a null sender by a matching Fire method.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Components;
using JalvorixSession;
using JalvorixSession.models;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Studio.Scripts.Jalvorix.UI;
using Studio2.Scripts.Controllers.TransformGizmo;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models.DataClasses;
using Studio2.Scripts.Models.Sources.Graph.GraphSettings;
using Studio2.Scripts.UI.MessageBox;
using StudioRuntimes;
using StudioRuntimes.FileAPI;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using Entity = Entities.Entity;
using Logger = Entities.Abstractions.Helper.Logger;

public class StudioUIManager : InjectableMonoBehaviour {
    #region Delegates

    /// <summary>
    /// Raised by SetUpdatedSceneThumbnail after the dashboard cache already holds the new texture,
    /// so listeners can read it straight away.
    /// </summary>
    public static event EventHandler<SceneId> onSceneThumbnailUpdated;
    public static event EventHandler onRequestPreviousCameraView;
    public static event EventHandler<CameraViewActorArgs> onCameraViewActor;
    public static event EventHandler<CameraLookAtArgs> onCameraLookAtRequested;
    public static event EventHandler<FixedCameraViews> onFixedCameraViewRequested;
    public static event EventHandler<CalibrationRequestArgs> onRequestNewtonCalibration;
    public static event EventHandler onRequestAllNewtonsCalibration;
    public static event EventHandler<bool> onResizing3dViewport;
    public static event EventHandler onSaveActorProfile;
    public static event EventHandler<NewtonComponent> onNewtonCalibrated;
    /// <summary>
    /// Carries no data; listeners read the new texture again through GetUserAvatar or
    /// GetLoggedInUserAvatar.
    /// </summary>
    public static event EventHandler onUserAvatarUpdated;

    #endregion

    #region Inner Types

    /// <summary>
    /// Serialized so its values and the status colour and icon maps can come from the scene; the
    /// methods inside act through the static config and uiContextManager, that is, the singleton's
    /// objects.
    /// </summary>
    [Serializable]
    public class StudioUIManagerConfig {
        #region Live Streaming

        /// <summary>
        /// True while at least one item is in liveForwardItems; an empty list means not streaming.
        /// </summary>
        public bool IsLivestreaming {
            get { return liveForwardItems.Count > 0; }
        }

        /// <summary>
        /// Returns an empty string for items that are not forwarded. Otherwise it joins the
        /// included connections, putting ",\n" before every entry but the first; excluded ones are
        /// skipped and do not advance the counter. Example: included connections A:1 and B:2 with
        /// one excluded between them give "IP A Port 1,\nIP B Port 2".
        /// </summary>
        public string GetTextForLiveStreamingItem(LiveStreamingItem liveStreamingItem) {
            string text = "";
            if (liveForwardItems.Contains(liveStreamingItem)) {
                int sensorCount = 0;
                var connections = new StringBuilder("");
                foreach (var liveStreamingConnection in liveStreamingItem.liveStreamingConnectionItems) {
                    if (liveStreamingConnection.isIncluded) {
                        connections.Append(
                            $"{(sensorCount == 0 ? "" : ",\n")}IP {liveStreamingConnection.ip} Port {liveStreamingConnection.port}");
                        sensorCount++;
                    }
                }

                text = connections.ToString();
            }


            return text;
        }

        #endregion

        #region Public Methods

        public void OnSceneLoaded() {
            uiContextManager.UpdateUiContext();
        }

        /// <summary>
        /// The hover is cleared before the context update, so the update does not see an entity
        /// from the unloaded scene.
        /// </summary>
        public void OnSceneUnloaded() {
            config.ClearHoveredSceneItem();
            uiContextManager.UpdateUiContext();
        }

        /// <summary>
        /// Hovering the same actor again changes nothing. A non-null actor first clears both slots,
        /// so an actor and a character are never hovered together. Example: character C hovered,
        /// HoverActor(A) leaves character null and actor A. Passing null clears only the actor
        /// slot.
        /// </summary>
        public void HoverActor(Entity actor) {
            if (hoveredActor.Value == actor) return;

            if (actor != null) {
                ClearHoveredSceneItem();
            }

            hoveredActor.Value = actor;
        }

        /// <summary>
        /// Same rules as HoverActor, with the roles of the two slots swapped.
        /// </summary>
        public void HoverCharacter(Entity character) {
            if (hoveredCharacter.Value == character) return;

            if (character != null) {
                ClearHoveredSceneItem();
            }

            hoveredCharacter.Value = character;
        }

        public void ClearHoveredSceneItem() {
            hoveredActor.Value = null;
            hoveredCharacter.Value = null;
        }

        #endregion

        #region Public Fields

        /// <summary>
        /// Set in Start and again by Update once a window resize has settled.
        /// </summary>
        public EventVariable<Vector2> windowResolution = new();
        public EventVariable<bool> workingInOfflineMode = new EventVariable<bool>(false);

        public EventVariable<StudioUser> loggedInUser = new();
        public EventVariable<RmpTeam> selectedTeam = new();
        public EventVariable<RmpProject> selectedProject = new();

        public EventVariable<bool> IsTimelineBarDragging = new(false);
        public EventVariable<LocomotionFilterArgs> ClipLocomotionFilter = new(new LocomotionFilterArgs());
        public EventVariable<bool> IsElevationTrackingEnabled = new(false);
        public EventVariable<bool> isGraphKeysVisible = new(false);

        public BaseGraphSettings graphSettings = new DefaultGraphSettings();
        /// <summary>
        /// Its count drives IsLivestreaming, and membership decides whether
        /// GetTextForLiveStreamingItem returns any text.
        /// </summary>
        public EventList<LiveStreamingItem> liveForwardItems = new EventList<LiveStreamingItem>();
        public EventVariable<Entity> hoveredActor = new();
        public EventVariable<Entity> hoveredCharacter = new();
        public EventVariable<bool> isHovering3DViewport = new();
        public EventVariable<HoveredGameObjectTypes> hoveredGameObjectType = new();
        public EventVariable<bool> isRendering3DLines = new();
        public EventVariable<GameObject> resizeHandlePrefab = new();
        public EventVariable<TransformControllerState> transformControllerState = new(TransformControllerState.Select);
        public EventVariable<TransformControllerSpace> transformControllerSpace =
            new(TransformControllerSpace.Local);
        public EventVariable<bool> sceneViewMirroredState = new EventVariable<bool>(false);
        public EventVariable<FixedCameraViews> FixedCameraView = new(FixedCameraViews.Front);
        public EventVariable<DetailsPanelType> detailsPanelType = new(DetailsPanelType.Entity);

        /// <summary>
        /// Empty in code; any entries come from the serialized config.
        /// </summary>
        public SerializedDictionary<HumanoidComponent.Status, Color> HumanoidStatusColors =
            new SerializedDictionary<HumanoidComponent.Status, Color>();
        public SerializedDictionary<HumanoidComponent.Status, Texture2D> HumanoidStatusIcons =
            new SerializedDictionary<HumanoidComponent.Status, Texture2D>();

        #endregion
    }

    /// <summary>
    /// Textures owned by the manager, keyed by their source id. The two thumbnail maps are
    /// concurrent because the downloader callback in GetSceneThumbnailImpl reads them before it
    /// posts texture work to the main thread.
    /// </summary>
    public class StudioUIManagerCache {
        public readonly Dictionary<UserId, Texture2D> UserAvatars = new();
        public readonly Dictionary<UserId, Texture2D> TeamMemberAvatars = new();
        public readonly Dictionary<TeamId, Texture2D> TeamAvatars = new();

        public readonly Dictionary<string, Texture2D> TeamLibraryPreviewImages = new();
        public readonly ConcurrentDictionary<SceneId, CacheEntry> DashboardSceneThumbnails = new();
        public readonly ConcurrentDictionary<SceneId, CacheEntry> SampleScenesThumbnails = new();

        public readonly Dictionary<string, CacheEntry> PromoTileImages = new();
        public readonly Dictionary<Version, CacheEntry> ReleaseInfoImages = new();
    }

    /// <summary>
    /// An entry is reused only while Timestamp is at least the source's modification time; entries
    /// that never get a Timestamp keep 0.
    /// </summary>
    public class CacheEntry {
        public long Timestamp { get; set; }
        public Texture2D Texture2D { get; set; }
    }

    #endregion

    #region Private Fields

    /// <summary>
    /// Set in Awake; if several instances wake, the last one wins.
    /// </summary>
    private static StudioUIManager s_instance;
    [SerializeField] private StudioUIManagerConfig _config;
    private readonly StudioUIManagerCache _cache = new();
    /// <summary>
    /// Any serialized value is replaced in Awake by a new UiContextManager.
    /// </summary>
    [SerializeField] private UiContextManager _uiContextManager;
    /// <summary>
    /// Last hover state written to config, so the config value only changes on transitions.
    /// </summary>
    private bool _isHovering3DViewport;
    private bool _isResizingScreen;
    /// <summary>
    /// Latest screen size seen; while the size keeps changing, _isResizingScreen stays true.
    /// </summary>
    private Vector2 _previousResolution;
    /// <summary>
    /// Created only outside the standalone Unity scene, so it stays null there.
    /// </summary>
    private ExceptionManager _exceptionManager;
    #region Dependency Injection

    [StudioInject(StudioInjectionKey.ISceneAssetDownloader)]
    private readonly ISceneAssetDownloader _sceneAssetDownloader;
    /// <summary>
    /// Static copy set by Initialize and used by the static thumbnail methods, separate from the
    /// injected instance field.
    /// </summary>
    private static ISceneAssetDownloader s_sceneAssetDownloader;

    [StudioInject(StudioInjectionKey.IStudioSceneManager)]
    private readonly ISceneManager _sceneManager;

    [StudioInject(StudioInjectionKey.IInfoManager)]
    private readonly IInfoManager _infoManager;
    /// <summary>
    /// Set by Initialize and used by the promo tile and release image downloads.
    /// </summary>
    private static IInfoManager s_infoManager;

    #endregion

    private Serilog.ILogger _logger;

    #endregion

    #region Public Properties

    public static StudioUIManagerConfig config => s_instance?._config;

    public static StudioUIManagerCache cache => s_instance?._cache;

    public static UiContextManager uiContextManager => s_instance?._uiContextManager;

    #endregion

    #region Unity Lifecycle

    /// <summary>
    /// The instance is published last, so the static accessors only see it after its logger and
    /// context manager exist.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        _logger = Logger.GetLogger<StudioUIManager>().WithUnityContext(this);        
        _uiContextManager = new UiContextManager();
        s_instance = this;
    }

    /// <summary>
    /// The starting screen size is both the first published resolution and the baseline for resize
    /// detection in Update.
    /// </summary>
    private void Start() {
        config.windowResolution.Value = new Vector2(Screen.width, Screen.height);
        _previousResolution = config.windowResolution.Value;

        if (!StudioRuntimeUnity.isStandaloneUnityScene) {
            // Receives the scene manager and the selectedProject value; UpdateLoggedInUser and
            // UpdateTeamId later feed it the user and team ids.
            _exceptionManager = new ExceptionManager(_sceneManager, config.selectedProject);
        }        
    }

    private void Update() {
        if (IsHovering3DViewport() != _isHovering3DViewport) {
            _isHovering3DViewport = IsHovering3DViewport();
            config.isHovering3DViewport.Value = _isHovering3DViewport;
        }

        // Debounces window resizes: a change of more than 1 pixel on either axis records the new
        // size and marks a resize, and the first later frame with no such change publishes it.
        // Example: 1920x1080 drags to 1900 and then 1850 wide; both frames only record, and the
        // next frame still at 1850 sets windowResolution to (1850, 1080). A 1-pixel change is
        // ignored.
        if (Math.Abs(_previousResolution.x - Screen.width) > 1 ||
            Math.Abs(_previousResolution.y - Screen.height) > 1) {
            _isResizingScreen = true;
            _previousResolution = new Vector2(Screen.width, Screen.height);
        }
        else if (_isResizingScreen) {
            config.windowResolution.Value = _previousResolution;
            _isResizingScreen = false;
        }
    }

    /// <summary>
    /// Destroys and empties six of the texture caches and drops the avatar subscription. The
    /// exception manager is disposed under the same standalone test that created it in Start.
    /// </summary>
    private void OnDestroy() {
        DestroyAndClearTextureDictionary(cache.UserAvatars);
        DestroyAndClearTextureDictionary(cache.TeamMemberAvatars);
        DestroyAndClearTextureDictionary(cache.TeamLibraryPreviewImages);
        DestroyAndClearTextureDictionary(cache.DashboardSceneThumbnails);
        DestroyAndClearTextureDictionary(cache.SampleScenesThumbnails);
        DestroyAndClearTextureDictionary(cache.TeamAvatars);

        if (config.loggedInUser.Value != null) {
            config.loggedInUser.Value.onAvatarUpdated -= User_onAvatarUpdated;
        }

        if (!StudioRuntimeUnity.isStandaloneUnityScene) {
            _exceptionManager.Dispose();
        }
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// Must run before any static download, thumbnail or upload method, since those call the
    /// services stored here.
    /// </summary>
    public static void Initialize(ISceneAssetDownloader sceneAssetDownloader,
        IInfoManager infoManager) {
        s_sceneAssetDownloader = sceneAssetDownloader;
        s_infoManager = infoManager;
    }

    /// <summary>
    /// Reads EventSystem.current and config, so it needs both to exist; a pointer over a gizmo
    /// still counts as over the viewport.
    /// </summary>
    private static bool IsHovering3DViewport() {
        // The pointer is not over a UI element, unless that element is a gizmo
        return (!EventSystem.current.IsPointerOverGameObject() ||
                config.hoveredGameObjectType.Value == HoveredGameObjectTypes.Gizmo) &&
               Application.isFocused; //This is checking the Unity window has focus
    }

    /// <summary>
    /// The old user's handler is removed before the value is replaced, so avatar events from a
    /// logged-out user stop updating the cache. A null user clears the id in the exception manager
    /// and skips loading an avatar.
    /// </summary>
    public static void UpdateLoggedInUser(StudioUser user) {
        if (config.loggedInUser.Value != null) {
            config.loggedInUser.Value.onAvatarUpdated -= User_onAvatarUpdated;
        }

        config.loggedInUser.Value = user;
        s_instance._exceptionManager.UpdateLoggedInUserID(user?.userId);

        if (config.loggedInUser.Value != null) {
            SetUserAvatar(config.loggedInUser.Value);
            config.loggedInUser.Value.onAvatarUpdated += User_onAvatarUpdated;
        }
    }

    /// <summary>
    /// Posts the texture update to the main thread through AsyncThread.RunOnMainThread, since
    /// Texture2D work is done there.
    /// </summary>
    private static void User_onAvatarUpdated(object sender, EventArgs e) {
        AsyncThread.RunOnMainThread(() => { SetUserAvatar(sender as StudioUser); });
    }

    public static void UpdateTeamId(TeamId teamId) {
        s_instance._exceptionManager.UpdateSelectedTeamID(teamId);
    }

    public static void ToggleLocomotionGizmosState() {
        // Passes the inverse of the stored preference, so each call flips it and saves it.
        UpdateGizmosState(!StudioRuntimeUnity.playerPrefs.isFootLockGizmosShown.Value);
    }

    /// <summary>
    /// An unchanged state returns early, so prefs are only saved on a real change.
    /// </summary>
    public static void UpdateGizmosState(bool state) {
        if (state == StudioRuntimeUnity.playerPrefs.isFootLockGizmosShown.Value) {
            return;
        }

        StudioRuntimeUnity.playerPrefs.isFootLockGizmosShown.Value = state;
        StudioRuntimeUnity.playerPrefs.Save();
    }

    #region Avatars

    /// <summary>
    /// Each user id first gets a 1x1 placeholder texture, so an entry exists even without image
    /// data. LoadImage then replaces that texture's pixels and size with the decoded avatar.
    /// </summary>
    private static void SetUserAvatarToDict(StudioUser user,
        Dictionary<UserId, Texture2D> dict
    ) {
        if (!dict.ContainsKey(user.userId)) {
            dict.Add(user.userId, new Texture2D(1, 1) { wrapMode = TextureWrapMode.Clamp });
        }

        if (user?.avatarByteArray == null) return;

        dict[user.userId].LoadImage(user.avatarByteArray);
    }

    /// <summary>
    /// Falls back to the generic user icon when the id is null, there is no entry, or the stored
    /// texture is null or destroyed, since Unity's != also catches destroyed objects.
    /// </summary>
    private static Texture2D GetAvatarFromDict(UserId userId,
        Dictionary<UserId, Texture2D> dict
    ) {
        if (userId != null && dict.TryGetValue(userId, out Texture2D avatar) && avatar != null) {
            return avatar;
        }

        return StudioIconManager.Config.generalIcons.genericIcons.User.texture;
    }

    /// <summary>
    /// Writes into the logged-in user cache and then notifies listeners; team member avatars go to
    /// a separate cache with no event.
    /// </summary>
    public static void SetUserAvatar(StudioUser user) {
        SetUserAvatarToDict(user, cache.UserAvatars);
        onUserAvatarUpdated?.Invoke(null, EventArgs.Empty);
    }

    public static Texture2D GetUserAvatar(UserId userId) {
        return GetAvatarFromDict(userId, cache.UserAvatars);
    }

    public static Texture2D GetLoggedInUserAvatar() {
        // When no one is logged in the id is null, so the generic user icon is returned.
        return GetUserAvatar(config.loggedInUser.Value?.userId);
    }

    public static void SetTeamMemberAvatar(StudioUser user) {
        SetUserAvatarToDict(user, cache.TeamMemberAvatars);
    }

    public static Texture2D GetTeamMemberAvatar(UserId userId) {
        return GetAvatarFromDict(userId, cache.TeamMemberAvatars);
    }

    #endregion

    #region Cleanup

    /// <summary>
    /// Runs the string-keyed overload on each dictionary in the list.
    /// </summary>
    public static void DestroyAndClearTextureDictionaries(
        List<Dictionary<string, Texture2D>> dictionaries
    ) {
        foreach (var dictionary in dictionaries) {
            DestroyAndClearTextureDictionary(dictionary);
        }
    }

    /// <summary>
    /// Unity's Destroy takes effect later in the frame; Clear drops the references at once. The
    /// overloads below differ only in key type or in taking the texture from a CacheEntry.
    /// </summary>
    public static void DestroyAndClearTextureDictionary(
        Dictionary<string, Texture2D> dictionary
    ) {
        foreach (var texture in dictionary.Values) {
            Destroy(texture);
        }

        dictionary.Clear();
    }
    
    public static void DestroyAndClearTextureDictionary(
        ConcurrentDictionary<SceneId, CacheEntry> dictionary
    ) {
        foreach (var texture in dictionary.Values) {
            Destroy(texture.Texture2D);
        }

        dictionary.Clear();
    }

    public static void DestroyAndClearTextureDictionary(
        Dictionary<TeamId, Texture2D> dictionary
    ) {
        foreach (var texture in dictionary.Values) {
            Destroy(texture);
        }

        dictionary.Clear();
    }

    public static void DestroyAndClearTextureDictionary(
        Dictionary<UserId, Texture2D> dictionary
    ) {
        foreach (var texture in dictionary.Values) {
            Destroy(texture);
        }

        dictionary.Clear();
    }

    #endregion
    
    /// <summary>
    /// Needs UIScaler.instance to exist; returns its shared scale factor value rather than a copy.
    /// </summary>
    public static EventVariable<float> GetScaleFactorEventVariable() {
        return UIScaler.instance.scaleFactor;
    }

    #region Camera Fire Methods
    /// <summary>
    /// The Fire methods raise their static event with a null sender and do nothing when there are
    /// no subscribers.
    /// </summary>
    public static void FireOnRequestPreviousCameraView() {
        onRequestPreviousCameraView?.Invoke(null, EventArgs.Empty);
    }

    public static void FireOnCameraViewActor(CameraViewActorArgs args) {
        onCameraViewActor?.Invoke(null, args);
    }
    
    public static void FireOnRequestCameraLookAt(CameraLookAtArgs cameraLookAtArgs) {
        onCameraLookAtRequested?.Invoke(null, cameraLookAtArgs);
    }
    
    public static void FireOnFixedCameraViewRequested(FixedCameraViews fixedCameraView) {
        onFixedCameraViewRequested?.Invoke(null, fixedCameraView);
    }

    public static void FireResizing3dViewport(bool isCollapsed) {
        onResizing3dViewport?.Invoke(null, isCollapsed);
    }
    

    #endregion

    #region Profile Actor Fire Methods
    public static void FireOnSaveActorProfile() {
        onSaveActorProfile?.Invoke(null, EventArgs.Empty);
    }
    #endregion

    #region Calibration Fire Methods
    public static void FireOnNewtonCalibrated(NewtonComponent newtonComponent) {
        onNewtonCalibrated?.Invoke(null, newtonComponent);
    }
    
    public static void FireOnRequestNewtonCalibration(CalibrationRequestArgs calibrationArgs) {
        onRequestNewtonCalibration?.Invoke(null, calibrationArgs);
    }
    
    public static void FireOnRequestAllNewtonsCalibration() {
        onRequestAllNewtonsCalibration?.Invoke(null, EventArgs.Empty);
    }
    
    #endregion

    /// <summary>
    /// The path is relative to a FallbackImages folder under Resources; Resources.Load returns null
    /// when nothing matches.
    /// </summary>
    public static Sprite LoadFallbackSprite(string filepath) {
        return Resources.Load<Sprite>(Path.Combine("FallbackImages", filepath));
    }

    /// <summary>
    /// A cached texture is returned while its Timestamp is at least the tile's UpdatedAtLong.
    /// Example: entry at 100 and tile at 150 downloads again, and the entry ends at 150.
    /// </summary>
    public static async Task<Texture2D> DownloadPromoTileImage(RmpPromoTile tile) {
        if (cache.PromoTileImages.TryGetValue(tile.Id, out var cacheEntry) &&
            cacheEntry.Timestamp >= tile.UpdatedAtLong) {
            return cacheEntry.Texture2D;
        }

        var image = await s_infoManager.DownloadPromoTileImage(tile);

        // Checked again after the await, since another call may have stored a current image
        // meanwhile.
        if (cache.PromoTileImages.TryGetValue(tile.Id, out cacheEntry) &&
            cacheEntry.Timestamp >= tile.UpdatedAtLong) {
            return cacheEntry.Texture2D;
        }

        // A failed download returns null and leaves any stale entry in place.
        if (image == null) return null;

        // A stale entry's old texture is destroyed before it is replaced; a new entry is stored
        // before its texture is filled.
        if (cacheEntry != null) {
            Destroy(cacheEntry.Texture2D);
        }
        else {
            cacheEntry = new CacheEntry();
            cache.PromoTileImages.Add(tile.Id, cacheEntry);
        }

        // LoadImage replaces this starting size with the decoded image's size.
        cacheEntry.Texture2D = new Texture2D(854, 408, TextureFormat.RGBA32, false);
        cacheEntry.Texture2D.LoadImage(image);
        cacheEntry.Texture2D.name = $"PromoTile {tile.Id}";
        cacheEntry.Timestamp = tile.UpdatedAtLong;
        return cacheEntry.Texture2D;
    }

    public static async Task<Texture2D> DownloadReleaseInfoImage(IVersionInfo versionInfo) {
        // Entries are keyed by version only, with no timestamp check, so any stored image is
        // reused.
        if (cache.ReleaseInfoImages.TryGetValue(versionInfo.Version, out var cacheEntry)) {
            return cacheEntry.Texture2D;
        }

        var image = await s_infoManager.DownloadReleaseInfoImage(versionInfo);

        if (image == null) return null;

        if (cacheEntry != null) {
            Destroy(cacheEntry.Texture2D);
        }
        else {
            cacheEntry = new CacheEntry();
            cache.ReleaseInfoImages.Add(versionInfo.Version, cacheEntry);
        }

        cacheEntry.Texture2D = new Texture2D(854, 408, TextureFormat.RGBA32, false);
        cacheEntry.Texture2D.LoadImage(image);
        cacheEntry.Texture2D.name = $"ReleaseInfoImage {versionInfo.Version}";
        return cacheEntry.Texture2D;
    }

    /// <summary>
    /// Dashboard and sample thumbnails share one implementation and differ only in the cache they
    /// use.
    /// </summary>
    public static Task<Texture2D> GetSceneThumbnail(RmpScene rmpScene) {
        return GetSceneThumbnailImpl(cache.DashboardSceneThumbnails, rmpScene);
    }

    public static Task<Texture2D> GetSampleSceneThumbnail(RmpScene rmpScene) {
        return GetSceneThumbnailImpl(cache.SampleScenesThumbnails, rmpScene);
    }
    
    /// <summary>
    /// A cached thumbnail is reused while its Timestamp is at least the scene's
    /// thumbnail_last_modified. Otherwise it downloads, checks the cache again after the await, and
    /// then refreshes or creates the entry.
    /// </summary>
    private static async Task<Texture2D> GetSceneThumbnailImpl(
        ConcurrentDictionary<SceneId, CacheEntry> inCache, RmpScene rmpScene
    ) {
        if (inCache.TryGetValue(rmpScene.scene_id, out var cacheEntry) &&
            cacheEntry.Timestamp >= rmpScene.thumbnail_last_modified) {
            return cacheEntry.Texture2D;
        }

        var image = await s_sceneAssetDownloader.GetThumbnailForScene(
            rmpScene,
            buffer => {
                s_instance._logger.Debug("Checking Scene {SceneID}", rmpScene.scene_id);
                try {
                    if (!inCache.TryGetValue(rmpScene.scene_id, out var entry))
                        return;

                    AsyncThread.RunOnMainThread(() => {
                        // A freshly added entry can still have no texture, so it is checked first.
                        if (entry.Texture2D != null) {
                            entry.Texture2D.LoadImage(buffer);
                        }
                    });
                }
                catch (Exception e) {
                    s_instance._logger.Error(e, "Failed to load thumbnail for scene {SceneID}", rmpScene.scene_id);
                }
            });

        if (inCache.TryGetValue(rmpScene.scene_id, out cacheEntry) &&
            cacheEntry.Timestamp >= rmpScene.thumbnail_last_modified) {
            return cacheEntry.Texture2D;
        }

        if (cacheEntry != null) {
            // Destroyed immediately, not at the end of the frame, because the entry takes a new
            // texture right away.
            DestroyImmediate(cacheEntry.Texture2D);
        }
        else {
            cacheEntry = new CacheEntry();
            // If another call added an entry for the scene in the meantime, TryAdd keeps that one
            // and this texture is returned without being cached.
            inCache.TryAdd(rmpScene.scene_id, cacheEntry);
        }

        cacheEntry.Texture2D = new Texture2D(512, 512, TextureFormat.RGBA32, false);
        cacheEntry.Texture2D.name = $"SceneThumbnail {rmpScene.scene_id}";
        cacheEntry.Timestamp = rmpScene.thumbnail_last_modified;
        // A null download falls back to the bytes of the ThumbnailFallback text asset in
        // Resources.
        cacheEntry.Texture2D.LoadImage(image ??
                                       Resources.Load<TextAsset>("FallbackImages/ThumbnailFallback").bytes);

        return cacheEntry.Texture2D;
    }

    /// <summary>
    /// The cache takes ownership of generatedThumbnail. A new entry keeps Timestamp 0, so a later
    /// GetSceneThumbnail for a scene with a positive thumbnail_last_modified downloads again.
    /// Listeners are told before the upload, and the bytes sent are JPEG at quality 100.
    /// </summary>
    public static async Task SetUpdatedSceneThumbnail(
        SceneId sceneId, ProjectId projectId, TeamId teamId, Texture2D generatedThumbnail
    ) {
        // Update the cache
        if (!cache.DashboardSceneThumbnails.ContainsKey(sceneId)) {
            cache.DashboardSceneThumbnails.TryAdd(sceneId,
                new CacheEntry() { Texture2D = generatedThumbnail });
        }
        else {
            // The old texture is destroyed only after the entry points at the new one, so a cache
            // read never returns it.
            var oldTexture = cache.DashboardSceneThumbnails[sceneId].Texture2D;
            cache.DashboardSceneThumbnails[sceneId].Texture2D = generatedThumbnail;
            Destroy(oldTexture);
        }

        // Alert also any UI elements that depend on it, so they can refresh
        onSceneThumbnailUpdated?.Invoke(null, sceneId);

        // Update it in the backend
        byte[] bytesOfPNG = generatedThumbnail.EncodeToJPG(100);
        await s_sceneAssetDownloader.UploadSceneThumbnailAsync(sceneId, projectId, teamId, bytesOfPNG);
    }

    public static void SelectProject(RmpProject project) {
        config.selectedProject.Value = project;
        // Selecting a project also switches the dashboard to the single-project panel;
        // ClearSelectedProject leaves the panel as it is.
        uiContextManager.SetDashboardPanel(DashboardPanelsEnum.SingleProject);
    }

    public static void ClearSelectedProject() {
        config.selectedProject.Value = null;
    }

    #endregion
}
