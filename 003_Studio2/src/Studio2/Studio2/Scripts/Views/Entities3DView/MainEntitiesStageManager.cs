/*
 * Keeps the studio's main 3D viewport cameras in step with the rest of the app: scene switches,
 * camera requests from the UI, mouse and keyboard shortcuts, mirroring and scene thumbnails. Awake
 * subscribes to presenter, UI-config, settings and render-pipeline events, and OnDestroy removes
 * the same set. The camera's pose is cached per scene id, so leaving a scene stores where the
 * camera was and returning restores it. Before the active scene changes, and on quit or when
 * leaving the scene canvas, the main camera renders into a cached 512x512 render texture, and the
 * result is handed to the UI manager as that scene's thumbnail.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Studio2.Scripts.Events;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Assets.Studio2.Scripts.Views.SceneView.UI.StandardCameraViews;
using Entities;
using Entities.Components;
using Entities.Abstractions.Helper;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Models.DataClasses;
using Studio2.Scripts.Rendering;
using Studio2.Scripts.Utilities;
using StudioRuntimes;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.Views.Entities3DView
{
    public class MainEntitiesStageManager : InjectableMonoBehaviour
    {
        /// <summary>
        /// Width and height of the square thumbnail, used for the render texture, the Texture2D and
        /// the ReadPixels rectangle, so all three always match.
        /// </summary>
        private const int SCREENSHOT_TEXTURE_WIDTH_HEIGHT = 512;

        /// <summary>
        /// The renderer data's first renderer feature is switched on or off whenever the ambient
        /// occlusion setting changes.
        /// </summary>
        [Header("Default Values")]
        [Header("Rendering")]
        [SerializeField] private ScriptableRendererData scriptableRendererData;

        [Header("Prefab Component References")]
        [SerializeField] private Camera mainCamera;
        /// <summary>
        /// Rendered together with the main camera and mirrored with it, but disabled while a
        /// thumbnail is captured so the thumbnail shows only what the main camera renders.
        /// </summary>
        [SerializeField] private Camera gizmoCamera;
        /// <summary>
        /// Does the actual camera moves: zoom, pan, free look, orbit and jumps to set views. This
        /// class decides when each move is allowed and passes in the input.
        /// </summary>
        [SerializeField] private CameraNavigation cameraNavigation;

        [Header("Scene Component References")]
        [SerializeField] private CameraViewsFloatingPanel cameraViewsFloatingPanel;

        /// <summary>
        /// LateUpdate advances this tracker every frame. It holds the entity being followed, if
        /// there is one, and moves the main camera's transform after it.
        /// </summary>
        private readonly WorldSpaceCameraObjectTracker                   _worldSpaceCameraObjectTracker      = new WorldSpaceCameraObjectTracker();
        /// <summary>
        /// Camera pose per scene id (sceneId.Value), written when a scene is left and read when it
        /// is loaded again.
        /// </summary>
        private readonly Dictionary<string, CameraTransform>             _cachedCameraTransforms             = new Dictionary<string, CameraTransform>();
        /// <summary>
        /// Used for a scene with no cached pose: the Front view at position (0, 1, 5).
        /// </summary>
        private readonly CameraTransform                                 _defaultCameraTransform             = new CameraTransform(new Vector3(0, 1, 5), FixedCameraViews.Front);
        /// <summary>
        /// Tokens from the shortcut subscriptions in Awake, kept so OnDestroy can unsubscribe all
        /// of them in one call.
        /// </summary>
        private readonly List<ShortcutSubscriptionToken>                 _shortcutSubscriptionTokens         = new List<ShortcutSubscriptionToken>();

        /// <summary>
        /// Read from StudioRuntimeUnity on each access rather than stored.
        /// </summary>
        private ShortcutsManager                                         _shortcutsManager                   => StudioRuntimeUnity.shortcutsManager;

        private List<Camera>                                             _allCameras;
        private RenderTexture                                            _sceneScreenshotRenderTexture;
        private bool                                                     _isSceneCameraHorizontallyFlipped;
        /// <summary>
        /// Pose saved before a look-at or actor view that asked to keep it.
        /// TrySetPreviousCameraView returns to it once and then sets it back to null.
        /// </summary>
        private CameraTransform                                          _prevCameraTransforrm;
        /// <summary>
        /// Projection with the X axis negated, built when mirroring is turned on. It is shared by
        /// both cameras, and each frame its focal terms are rewritten from the current field of
        /// view.
        /// </summary>
        private Matrix4x4                                                _baseCameraProjectionMatrix;
        private IStudioScene                                             _activeScene;
        private bool                                                     _isHovering3DViewport;
        private bool                                                     _isActivelyInCameraFreeLook;
        private ActorNameTooltipFloatingPanel                            _actorNameTooltipFloatingPanel;
        private ILogger                                                  _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<MainEntitiesStageManager>().WithUnityContext(this);

            _allCameras = new List<Camera>() { mainCamera, gizmoCamera };
            InstantiateCachedRenderTexture();
            // The cameras start active only if the scene canvas is already showing, because the
            // canvas change handler fires only on later changes.
            SetMainCamerasState(StudioUIManager.uiContextManager.mainStudioCanvas.Value == MainStudioCanvas.Scene);
            // Every subscription from here to the render pipeline hooks has a matching removal in
            // OnDestroy, so adding one here needs a matching line there.
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.isAmbientOcclusionEnabled.onValueChanged += IsAmbientOcclusionEnabled_onValueChanged;
            ViewPortEvents.OnViewPortChanged += ViewPortEvents_OnViewPortChanged;
            ScenePresenter.instance.onSceneLoaded += ScenePresenter_onSceneLoaded;
            ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
            ScenePresenter.instance.onRequestCameraFollow += ScenePresenter_onRequestCameraFollow;
            StudioUIManager.onRequestPreviousCameraView += StudioUIManager_onRequestPreviousCameraView;
            StudioUIManager.onCameraViewActor += StudioUIManager_onCameraViewActor;
            StudioUIManager.onCameraLookAtRequested += StudioUIManager_onCameraLookAtRequested;
            StudioUIManager.onFixedCameraViewRequested += StudioUIManager_onFixedCameraViewRequested;
            StudioUIManager.onNewtonCalibrated += StudioUIManager_onNewtonCalibrated;
            StudioUIManager.config.hoveredActor.onValueChanged += HoveredActor_OnValueChanged;
            StudioUIManager.config.hoveredCharacter.onValueChanged += HoveredCharacter_onValueChanged;
            StudioUIManager.config.sceneViewMirroredState.onValueChanged += SceneViewMirroredState_onValueChanged;
            StudioUIManager.config.isHovering3DViewport.onValueChanged += IsHovering3DViewport_onValueChanged;
            StudioUIManager.uiContextManager.mainStudioCanvas.onValueChanged += MainStudioCanvas_onValueChanged; ;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged += IsCalibrationInProgress_onValueChanged;
            // These hooks run around each camera's render so culling can be inverted while
            // mirrored and reset afterwards.
            RenderPipelineManager.beginCameraRendering += RenderPipelineManager_beginCameraRendering;
            RenderPipelineManager.endCameraRendering += RenderPipelineManager_endCameraRendering;

            // The default-view shortcut is a keyboard shortcut with no arguments. The four mouse
            // shortcuts below get mouse movement and scroll deltas.
            _shortcutSubscriptionTokens.Add(_shortcutsManager.SubscribeToKeyboardShortcut("scene-go-to-default-camera-view", OnMoveCameraToDefaultPosition));
            _shortcutSubscriptionTokens.Add(_shortcutsManager.SubscribeToMouseShortcut("scene-free-look", OnFreeLook));
            _shortcutSubscriptionTokens.Add(_shortcutsManager.SubscribeToMouseShortcut("scene-orbit-around-selected-object", OnOrbitAroundSelectedEntity));
            _shortcutSubscriptionTokens.Add(_shortcutsManager.SubscribeToMouseShortcut("scene-pan-camera", OnPanCamera));
            _shortcutSubscriptionTokens.Add(_shortcutsManager.SubscribeToMouseShortcut("scene-zoom-viewport", OnZoomCamera));
        }

        private void Start()
        {
            _actorNameTooltipFloatingPanel = FloatingPanel.Get<ActorNameTooltipFloatingPanel>(FloatingPanelIdentity.ACTOR_NAME_TOOLTIP_PANEL);
        }


        private void Update()
        {
            // Free look starts only when the right mouse button goes down over the viewport, and
            // it stays on while the button is held even if the cursor leaves.
            if (_isHovering3DViewport && Input.GetMouseButtonDown(1))
            {
                _isActivelyInCameraFreeLook = true;
                cameraNavigation.SetIsActivelyInCameraFreeLook(_isActivelyInCameraFreeLook);
            }

            // Release is checked without the hover condition, so letting go anywhere ends free
            // look and the flag cannot get stuck.
            if (Input.GetMouseButtonUp(1))
            {
                _isActivelyInCameraFreeLook = false;
                cameraNavigation.SetIsActivelyInCameraFreeLook(_isActivelyInCameraFreeLook);
            }

            // While mirrored, the custom projection is rebuilt every frame so a change to the
            // field of view or aspect is picked up. A custom projectionMatrix otherwise stays
            // fixed.
            if (_isSceneCameraHorizontallyFlipped)
            {
                UpdateCameraValuesForFlippedCustomProjectionMatrix();
            }
        }

        private void LateUpdate()
        {
            // Runs in LateUpdate, so the camera follows the entity using positions already updated
            // during this frame's Update calls.
            _worldSpaceCameraObjectTracker.UpdateTracking();
        }

        private async void OnApplicationQuit()
        {
            // Captures and uploads a thumbnail of the scene that is open when the app quits. The
            // call returns early when no scene or world is loaded.
            await UpdateScreenshotOfScene(_activeScene);
        }

        private void OnDestroy()
        {
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.isAmbientOcclusionEnabled.onValueChanged -= IsAmbientOcclusionEnabled_onValueChanged;
            ViewPortEvents.OnViewPortChanged -= ViewPortEvents_OnViewPortChanged;
            ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
            ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
            ScenePresenter.instance.onRequestCameraFollow -= ScenePresenter_onRequestCameraFollow;
            StudioUIManager.onRequestPreviousCameraView -= StudioUIManager_onRequestPreviousCameraView;
            StudioUIManager.onCameraViewActor -= StudioUIManager_onCameraViewActor;
            StudioUIManager.onCameraLookAtRequested -= StudioUIManager_onCameraLookAtRequested;
            StudioUIManager.onFixedCameraViewRequested -= StudioUIManager_onFixedCameraViewRequested;
            StudioUIManager.onNewtonCalibrated -= StudioUIManager_onNewtonCalibrated;
            StudioUIManager.config.hoveredActor.onValueChanged -= HoveredActor_OnValueChanged;
            StudioUIManager.config.hoveredCharacter.onValueChanged -= HoveredCharacter_onValueChanged;
            StudioUIManager.config.sceneViewMirroredState.onValueChanged -= SceneViewMirroredState_onValueChanged;
            StudioUIManager.config.isHovering3DViewport.onValueChanged -= IsHovering3DViewport_onValueChanged;
            StudioUIManager.uiContextManager.mainStudioCanvas.onValueChanged -= MainStudioCanvas_onValueChanged; ;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged -= IsCalibrationInProgress_onValueChanged;
            RenderPipelineManager.beginCameraRendering -= RenderPipelineManager_beginCameraRendering;
            RenderPipelineManager.endCameraRendering -= RenderPipelineManager_endCameraRendering;

            // The screenshot texture was created in Awake. Release frees its GPU memory.
            if(_sceneScreenshotRenderTexture != null)
            {
                _sceneScreenshotRenderTexture.Release();
            }

            // Unsubscribes every shortcut token from Awake in one call. The list is then cleared
            // so the tokens are not reused.
            _shortcutsManager.UnsubscribeFrom(_shortcutSubscriptionTokens);
            _shortcutSubscriptionTokens.Clear();
        }

        /// <summary>
        /// Runs the scene switch in order: thumbnail and cache the pose of the scene being left,
        /// then swap the active scene, then restore the new scene's cached pose or the default.
        /// </summary>
        private async void ScenePresenter_onSceneLoaded(object sender, IStudioScene e)
        {
            if (_activeScene != null)
            {
                await UpdateScreenshotOfScene(_activeScene);
                // Indexer assignment adds or overwrites, so returning to a scene again just
                // updates its entry.
                _cachedCameraTransforms[_activeScene.sceneId.Value] = GetCurrentCameraTransformValues();
            }

            _activeScene = e;
            // Camera navigation is turned off while no scene is loaded, for example when e is
            // null.
            cameraNavigation.SetEnabled(_activeScene != null);

            if (_activeScene != null)
            {
                // A scene seen before gets its last pose back. Otherwise the camera goes to
                // _defaultCameraTransform.
                var newCamTransform = _cachedCameraTransforms.TryGetValue(_activeScene.sceneId.Value, out var cachedTransform)
                    ? cachedTransform
                    : _defaultCameraTransform;

                SetCameraTransform(newCamTransform);
            }
        }

        private async void SceneManager_OnSceneUnloaded(object sender, string sceneId)
        {
            cameraNavigation.SetEnabled(false);

            if (_activeScene?.sceneId?.Value != sceneId)
            {
                return;
            }

            await UpdateScreenshotOfScene(_activeScene);

            if (!_cachedCameraTransforms.ContainsKey(sceneId))
            {
                _cachedCameraTransforms.Add(sceneId, GetCurrentCameraTransformValues());
            }
            else
            {
                _cachedCameraTransforms[sceneId] = GetCurrentCameraTransformValues();
            }

            if (_activeScene.sceneId?.Value == sceneId)
            {
                _activeScene = null;
            }
        }

        /// <summary>
        /// Sets the camera transform directly, without going through cameraNavigation.
        /// </summary>
        private void SetCameraTransform(CameraTransform sceneCameraTransform)
        {
            mainCamera.transform.position = sceneCameraTransform.Position;
            mainCamera.transform.localEulerAngles = sceneCameraTransform.Rotation;
        }

        private CameraTransform GetCurrentCameraTransformValues()
        {
            // Returns an all-zero pose if the camera has already been destroyed, for example
            // during teardown, so callers still get a value.
            if (mainCamera == null)
            {
                return new CameraTransform(position: Vector3.zero, rotation: Vector3.zero);
            }
            return new CameraTransform(
                mainCamera.transform.position,
                mainCamera.transform.localEulerAngles);
        }

        private void TrySetPreviousCameraView()
        {
            if(_prevCameraTransforrm != null)
            {
                // Passes false for the second argument, as the look-at path does, while the set
                // views pass true.
                cameraNavigation.SetCameraView(_prevCameraTransforrm, false);
                // Cleared so a second restore request does nothing until a new view is saved.
                _prevCameraTransforrm = null;
            }
        }

        private void StopCameraTracking()
        {
            _worldSpaceCameraObjectTracker.ClearTrackedObject();
        }

        private void StudioUIManager_onCameraLookAtRequested(object sender, CameraLookAtArgs cameraLookAtArgs)
        {
            // The current pose is kept only when the caller asks for it. Otherwise an older saved
            // pose stays in place.
            if (cameraLookAtArgs.SavePreviousCameraView)
            {
                _prevCameraTransforrm = cameraNavigation.GetCameraTransform();
            }

            cameraNavigation.SetCameraView(cameraLookAtArgs.View, false);
        }

        private void StudioUIManager_onFixedCameraViewRequested(object sender, FixedCameraViews e)
        {
            SetFixedCameraView(e);
        }

        /// <summary>
        /// Finishing a calibration returns the camera to the view saved before it, if one was
        /// saved.
        /// </summary>
        private void StudioUIManager_onNewtonCalibrated(object sender, NewtonComponent e)
        {
            TrySetPreviousCameraView();
        }

        private void StudioUIManager_onRequestPreviousCameraView(object sender, System.EventArgs e)
        {
            TrySetPreviousCameraView();
        }

        private void StudioUIManager_onCameraViewActor(object sender, CameraViewActorArgs args)
        {
            // Same save rule as the look-at request, so a later previous-view request returns to
            // the pose before the actor view.
            if(args.SavePreviousCameraView)
            {
                _prevCameraTransforrm = cameraNavigation.GetCameraTransform();
            }
            SetFixedCameraView(args.FixedCameraView, args.ActorEntity);
        }

        private void ViewPortEvents_OnViewPortChanged(object sender, CameraNavigationOperationType cameraNavigationEventType)
        {
            // Panning or Keyboard controls were used to move the camera. Stop following the object.
            if (_worldSpaceCameraObjectTracker.IsTrackingObject)
            {
                // Only panning and keyboard flying stop the follow. Other navigation operations
                // leave an active follow in place.
                if (cameraNavigationEventType == CameraNavigationOperationType.Pan
                || cameraNavigationEventType == CameraNavigationOperationType.KeyboardFly)
                {
                    ScenePresenter.instance.RequestStopCameraFollow();
                }
            }

            // Update the FixedCameraView state to None, Front, Back, Left or Right, if the current LocalRotation is approximately
            // equal, otherwise, set it to None.
            StudioUIManager.config.FixedCameraView.Value = CameraTransformHelper.GetFixedCameraView(mainCamera.transform.localEulerAngles);
        }

        private void HoveredActor_OnValueChanged(object sender, Entity newHoveredEntity)
        {
            // Hovering over actors and characters and changing the selection are all passed to the
            // same tooltip panel, which decides whether to show it.
            _actorNameTooltipFloatingPanel.TryOpenOnEntityHovered(newHoveredEntity);
        }

        private void ScenePresenter_onSelectedSceneItemChanged(object sender, SelectedSceneItemChangedEventArgs e)
        {
            _actorNameTooltipFloatingPanel.OnNewEntitySelected(e.NewSelectedEntity);
        }

        private void ScenePresenter_onRequestCameraFollow(object sender, RequestCameraFollowArgs args)
        {
            // Happen when current selection has been removed and has set LookAtEntity == null.
            if (args.EntityToFollow == null)
            {
                // A null target only stops tracking. The camera stays where it is.
                StopCameraTracking();
                return;
            }

            // Changing the camera position as soon as a new entity is being followed.
            SetFixedCameraView(FixedCameraViews.None, args.EntityToFollow);
            // The tracker gets the camera's transform and the follow arguments. LateUpdate then
            // moves the camera each frame until tracking is cleared.
            _worldSpaceCameraObjectTracker.SetupCameraTracking(mainCamera.gameObject.transform, args);
        }

        private void HoveredCharacter_onValueChanged(object sender, Entity newHoveredCharacter)
        {
            _actorNameTooltipFloatingPanel.TryOpenOnCharacterHovered(newHoveredCharacter);
        }

        /// <summary>
        /// Mirroring updates three things: the flag read by Update and the culling hook, the
        /// navigation, so input directions can match, and the projection of every camera in
        /// _allCameras.
        /// </summary>
        private void SetCameraMirroring(bool mirroringState)
        {
            _isSceneCameraHorizontallyFlipped = mirroringState;
            cameraNavigation.SetHorizontallyMirrored(mirroringState);
            foreach (Camera camera in _allCameras)
            {
                SetHorizontalFlipCameraProjectionMatrixState(camera, mirroringState);
            }
        }

        private void SetHorizontalFlipCameraProjectionMatrixState(Camera camera, bool flipHorizontally)
        {
            // Resetting first puts the camera back on its built-in projection. When mirroring is
            // off, that is all that happens.
            camera.ResetProjectionMatrix();
            if (flipHorizontally)
            {
                // Multiplying by Scale(-1, 1, 1) negates the X column, which mirrors the image
                // left to right.
                _baseCameraProjectionMatrix = camera.projectionMatrix * Matrix4x4.Scale(new Vector3(-1, 1, 1));
            }
        }

        private void UpdateCameraValuesForFlippedCustomProjectionMatrix()
        {
            foreach (Camera camera in _allCameras)
            {
                SetFieldOfViewInFlippedCustomProjectionMatrix(camera);
            }
        }

        private void SetFieldOfViewInFlippedCustomProjectionMatrix(Camera camera)
        {
            // Dividing the vertical field of view in degrees by 114.59156 (about 360/π) gives half
            // the angle in radians. For fov 60 that is 0.5236 rad, tan 0.5774, cotangent 1.732.
            float cotanOfFOV = 1 / Mathf.Tan(camera.fieldOfView / 114.59156f);
            // With aspect 16/9 (1.778), the X focal term is 1.732 / 1.778 ≈ 0.974. It is stored
            // negated below so the image stays mirrored.
            float focalLengthInX = cotanOfFOV / camera.aspect;
            Matrix4x4 flippedOriginalProjectiveMatrix = _baseCameraProjectionMatrix;
            flippedOriginalProjectiveMatrix[0, 0] = -focalLengthInX;
            flippedOriginalProjectiveMatrix[1, 1] = cotanOfFOV;
            // Setting projectionMatrix stops Unity from updating it automatically, which is why
            // Update calls this every frame while mirrored.
            camera.projectionMatrix = flippedOriginalProjectiveMatrix;
        }

        private void RenderPipelineManager_beginCameraRendering(ScriptableRenderContext arg1, Camera arg2)
        {
            // A mirrored projection reverses triangle winding, so culling is inverted for this
            // camera's render to keep front faces visible.
            GL.invertCulling = _isSceneCameraHorizontallyFlipped;
        }

        private void RenderPipelineManager_endCameraRendering(ScriptableRenderContext arg1, Camera arg2)
        {
            // Reset after every camera so the inverted setting never carries over to other
            // rendering.
            GL.invertCulling = false;
        }

        public Texture2D CreateThumbnailFromCamera()
        {
            // Mirroring is turned off before the capture and is not turned back on afterwards.
            StudioUIManager.config.sceneViewMirroredState.Value = false;

            var thumbnail = new Texture2D(SCREENSHOT_TEXTURE_WIDTH_HEIGHT, SCREENSHOT_TEXTURE_WIDTH_HEIGHT, TextureFormat.RGBA32, false);

            // Renders the main camera once into the offscreen texture. The thumbnail is read back
            // from it and then the camera goes back to rendering to the screen.
            mainCamera.targetTexture = _sceneScreenshotRenderTexture;
            gizmoCamera.enabled = false;

            mainCamera.Render();

            // ReadPixels copies from the active render texture, so it must be set before the read
            // and cleared afterwards.
            RenderTexture.active = _sceneScreenshotRenderTexture;
            Rect newScreenshotRect = new Rect(0, 0, SCREENSHOT_TEXTURE_WIDTH_HEIGHT, SCREENSHOT_TEXTURE_WIDTH_HEIGHT);
            thumbnail.ReadPixels(newScreenshotRect, 0, 0);
            // Apply uploads the pixels that were read so the texture can be used.
            thumbnail.Apply();

            RenderTexture.active = null;
            mainCamera.targetTexture = null;
            gizmoCamera.enabled = true;

            return thumbnail;
        }

        private void InstantiateCachedRenderTexture()
        {
            // No depth buffer is requested (depth 0). The texture uses 8x MSAA and no mipmaps, and
            // it is reused for every capture.
            _sceneScreenshotRenderTexture = new RenderTexture(SCREENSHOT_TEXTURE_WIDTH_HEIGHT, SCREENSHOT_TEXTURE_WIDTH_HEIGHT, 0, RenderTextureFormat.ARGB32);
            _sceneScreenshotRenderTexture.antiAliasing = 8;
            _sceneScreenshotRenderTexture.autoGenerateMips = false;
            _sceneScreenshotRenderTexture.Create();
        }

        private async Task UpdateScreenshotOfScene(IStudioScene loadedScene)
        {
            // Returns early when there is no scene or the scene has no world, so there is nothing
            // to capture.
            if (loadedScene?.world == null)
            {
                return;
            }

            var thumbnail = CreateThumbnailFromCamera();
            // Sends the thumbnail with the scene, project and team ids so the UI manager can store
            // it for that scene.
            await StudioUIManager.SetUpdatedSceneThumbnail(loadedScene.sceneId, loadedScene.projectId, loadedScene.teamId, thumbnail);
        }

        private async void MainStudioCanvas_onValueChanged(object sender, MainStudioCanvas currentStudioScreen)
        {
            if (currentStudioScreen == MainStudioCanvas.Scene)
            {
                SetMainCamerasState(true);
            }
            else
            {
                // Leaving the scene canvas deactivates both cameras and then captures a thumbnail.
                // CreateThumbnailFromCamera calls Render directly on the main camera.
                SetMainCamerasState(false);
                await UpdateScreenshotOfScene(_activeScene);
            }
        }

        private void IsCalibrationInProgress_onValueChanged(object sender, bool isCalibrating)
        {
            // The follow is paused or resumed while calibration runs. The followed entity is not
            // cleared.
            _worldSpaceCameraObjectTracker.SetCameraTrackingDisabled(isCalibrating);
        }

        private void SetMainCamerasState(bool areActive)
        {
            mainCamera.gameObject.SetActive(areActive);
            gizmoCamera.gameObject.SetActive(areActive);
            // Fog density is 0.03 while the scene cameras are active and 0.06 otherwise.
            RenderSettings.fogDensity = areActive ? 0.03f : 0.06f;
        }

        private void SceneViewMirroredState_onValueChanged(object sender, bool mirroredState)
        {
            SetCameraMirroring(mirroredState);
        }

        private void IsAmbientOcclusionEnabled_onValueChanged(object sender, bool isEnabled)
        {
            scriptableRendererData.rendererFeatures[0].SetActive(isEnabled);
        }

        private void IsHovering3DViewport_onValueChanged(object sender, bool e)
        {
            _isHovering3DViewport = e;
            // The hover flag is kept here for the free-look and zoom checks and is also passed to
            // navigation.
            cameraNavigation.SetIsHoveringViewport(_isHovering3DViewport);
        }

        /// <summary>
        /// A view request is aimed at the selected entity (or the entity that stands in for it when
        /// followed) if there is one, and otherwise at the point the camera already looks at.
        /// </summary>
        private void SetFixedCameraView(FixedCameraViews cameraView)
        {
            if (cameraView == FixedCameraViews.None)
            {
                return;
            }

            if (TryGetSelectedEntityToFllow(out var selectedEntity))
            {
                SetFixedCameraView(cameraView, selectedEntity);
            }
            else
            {
                SetFixedCameraView(cameraView, cameraNavigation.GetCameraLookAtPosition());
            }
        }

        private void SetFixedCameraView(FixedCameraViews cameraView, Entity targetEntity)
        {
            // The view is aimed at the entity's center, which is the hip for humanoids.
            SetFixedCameraView(cameraView, GetEntityCenterPosition(targetEntity));
        }

        private void SetFixedCameraView(FixedCameraViews cameraView, Vector3 targetPosition)
        {
            // None means no set view, so the camera is left where it is.
            if (cameraView == FixedCameraViews.None)
            {
                return;
            }

            cameraNavigation.SetCameraView(new CameraTransform(targetPosition, cameraView), true);
        }

        private void OnMoveCameraToDefaultPosition()
        {
            // Each shortcut handler first asks the UI context whether the action is blocked. The
            // allow flags name the states in which the action may still run.
            if (StudioUIManager.uiContextManager.BlockActionInStates(allowWhileRecording: true, allowWhileCalibrating: true, allowWhileEditingActorProfile: true))
            {
                return;
            }

            SetFixedCameraView(FixedCameraViews.Front);
        }

        private void OnZoomCamera(Vector2 mouseMovement, Vector2 mouseScroll)
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates(allowWhileRecording: true, allowWhileCalibrating: true, allowWhileEditingActorProfile: true))
            {
                return;
            }

            if (!_isHovering3DViewport)
            {
                return;
            }

            // Only vertical scroll is used, and zoom also needs the cursor over the viewport.
            cameraNavigation.ZoomCamera(mouseScroll.y);
        }

        private void OnFreeLook(Vector2 mouseMovement, Vector2 mouseScroll)
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates(allowWhileRecording: true, allowWhileCalibrating: true, allowWhileEditingActorProfile: true))
            {
                return;
            }

            // The flag is set and cleared by the right-button logic in Update, so mouse movement
            // is ignored outside a held free look.
            if (!_isActivelyInCameraFreeLook)
            {
                return;
            }

            cameraNavigation.FreeLookCamera(mouseMovement);
        }

        private void OnPanCamera(Vector2 mouseMovement, Vector2 mouseScroll)
        {
            if (StudioUIManager.uiContextManager.BlockActionInStates(allowWhileRecording: true, allowWhileCalibrating: true, allowWhileEditingActorProfile: true))
            {
                return;
            }

            // Panning has no hover check, unlike zoom.
            cameraNavigation.PanCamera(mouseMovement);
        }

        private void OnOrbitAroundSelectedEntity(Vector2 mouseMovement, Vector2 mouseScroll)
        {
            // No allowWhileCalibrating argument is passed here, unlike the other shortcut
            // handlers, so calibration is left to that method's default.
            if (StudioUIManager.uiContextManager.BlockActionInStates(allowWhileRecording: true, allowWhileEditingActorProfile: true))
            {
                return;
            }

            // Orbiting needs a selection. Without one, the mouse movement is ignored.
            if (TryGetSelectedEntityToFllow(out var selectedEntity))
            {
                cameraNavigation.RotateCameraAroundPosition(GetEntityCenterPosition(selectedEntity), mouseMovement);
            }
        }

        private Vector3 GetEntityCenterPosition(Entity entity)
        {
            // Entities without a HumanoidComponent use their own position. Humanoids use the hip
            // entity's position. Both are converted to Unity coordinates.
            if (!entity.TryGetComponent<HumanoidComponent>(out var humanoidComponent))
            {
                return EntityHelper.ConvertToUnity(entity.transform.position);
            }

            return EntityHelper.ConvertToUnity(humanoidComponent.hip.entity.transform.position);
        }

        private bool TryGetSelectedEntityToFllow(out Entity selectedEntity)
        {
            // The selection is mapped through EntityVisualizerHelper to the entity the camera
            // should follow.
            if(ScenePresenter.instance.TryGetSelectedEntity(out selectedEntity))
            {
                selectedEntity = EntityVisualizerHelper.GetEntityToFollow(selectedEntity);
            }

            // Success means the resulting entity is not null, whether or not a selection existed.
            return selectedEntity != null;
        }
    }
}
