/*
 * Decides which development-only UI features are visible, and lets a typed key sequence toggle a
 * saved god mode that changes that decision. Awake works out the current environment, refills the
 * static feature table and sets each feature's isVisible value. Update checks keystrokes every
 * frame; when the five-key sequence completes, ToggleGodMode flips the preference, works out the
 * environment again and reapplies visibility. The feature table, the feature instances and
 * onGodModeToggled are static, so every instance of this component shares them, while the
 * environment and sequence progress belong to one instance.
 */
using UnityEngine;
using System;
using Entities.Persistence.Notifications;
using GarmeDor.models.auth;

namespace Studio2.Scripts.Managers
{
    /// <summary>
    /// Used to determine which advanced features need to be shown in the UI
    /// </summary>
    public class HideFeaturesManager : MonoBehaviour
    {
        /// <summary>
        /// Environment that each feature's flags are tested against; recomputed by
        /// PlayerPrefsToStudioEnvironment in Awake and after every god mode toggle.
        /// </summary>
        private StudioUIEnvironment _environment;

        /// <summary>
        /// Static and public, so it outlives this component; Awake clears and refills it and
        /// UpdateHiddenItemsVisibility walks its values, so a feature left out of it never has its
        /// isVisible set.
        /// </summary>
        public static SerializedDictionary<DevelopmentFeatureItemsEnum, DevelopmentFeature> developmentFeatures = new SerializedDictionary<DevelopmentFeatureItemsEnum, DevelopmentFeature>();

        /// <summary>
        /// Keys to press in order, one keydown each, to toggle god mode; _sequenceIndex points at
        /// the next expected key.
        /// </summary>
        private static readonly KeyCode[] s_enableAllSequence = new KeyCode[] { KeyCode.I, KeyCode.D, KeyCode.D, KeyCode.Q, KeyCode.D };

        /// <summary>
        /// Each argument is the set of environment flags the feature shows in; the feature is only
        /// evaluated once Awake has added it to developmentFeatures.
        /// </summary>
        public static readonly DevelopmentFeature characterize = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature convertToTeamAsset = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature retargetBake = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature hiddenSceneOptions = new DevelopmentFeature(StudioUIEnvironment.Development);
        public static readonly DevelopmentFeature noSceneClipDurationLimitation = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature entityComponentGizmos = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature createAssetLight = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature createAssetCamera = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature createAssetProp = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature graphPanel = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature teamLibraryAssets = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature hideEntitiesHierarchy = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature debugPanel = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature freeformTranslateGizmo = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature transformRotate = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature transformSpaceSelection = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature sceneViewLibrariesSelector = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature sceneCollaborators = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature assetCount = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature buildVersionOverlay = new DevelopmentFeature(StudioUIEnvironment.Staging);
        public static readonly DevelopmentFeature usbDeviceFunctions = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature liveInputDebugInfo = new DevelopmentFeature(StudioUIEnvironment.None);
        public static readonly DevelopmentFeature sceneHistory = new DevelopmentFeature(StudioUIEnvironment.Development);
        public static readonly DevelopmentFeature GltfExport = new DevelopmentFeature(StudioUIEnvironment.Development);
        public static readonly DevelopmentFeature CoilProResidualVolumeDrawType = new DevelopmentFeature(StudioUIEnvironment.Development);

        /// <summary>
        /// Raised after the preference is saved and visibility reapplied, carrying the new god mode
        /// state.
        /// </summary>
        public static event EventHandler<bool> onGodModeToggled;

        /// <summary>
        /// Index in s_enableAllSequence of the next expected key; it goes back to 0 on a wrong key
        /// or once the sequence completes, so it stays below the array length between frames.
        /// </summary>
        private int _sequenceIndex;
        private bool _isDetected;

        private void Awake()
        {
            _environment = PlayerPrefsToStudioEnvironment();
            
            // The dictionary is static, so clearing first stops Add from throwing on duplicate
            // keys when Awake runs again, for example for a second instance.
            developmentFeatures.Clear();
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.Characterize, characterize);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.ConvertToTeamAsset, convertToTeamAsset);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.RetargetBake, retargetBake);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.HiddenSceneOptions, hiddenSceneOptions);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.NoSceneClipDurationLimitation, noSceneClipDurationLimitation);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.EntityComponentGizmos, entityComponentGizmos);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.UsbDeviceFunctions, usbDeviceFunctions);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.LiveInputDebugInfo, liveInputDebugInfo);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.SceneHistory, sceneHistory);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.GltfExport, GltfExport);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.CoilProResidualVolumeDrawType, CoilProResidualVolumeDrawType);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.CreateAssetLight, createAssetLight);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.CreateAssetCamera, createAssetCamera);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.CreateAssetProp, createAssetProp);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.GraphPanel, graphPanel);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.TeamLibraryAssets, teamLibraryAssets);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.HideEntitiesHierarchy, hideEntitiesHierarchy);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.DebugPanel, debugPanel);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.FreeformTranslateGizmo, freeformTranslateGizmo);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.RotateGizmo, transformRotate);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.TransformSpaceSelection, transformSpaceSelection);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.SceneViewLibrariesSelector, sceneViewLibrariesSelector);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.SceneCollaborators, sceneCollaborators);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.AssetCount, assetCount);
            developmentFeatures.Add(DevelopmentFeatureItemsEnum.BuildVersionOverlay, buildVersionOverlay);

            UpdateHiddenItemsVisibility();
        }

        private StudioUIEnvironment AuthToStudioEnvironment(AuthEnvironment env)
        {
            switch (env)
            {
                // A local auth environment is treated as Development in the UI; any value not
                // listed falls to None.
                case AuthEnvironment.Local:
                    return StudioUIEnvironment.Development;
                case AuthEnvironment.DevRelease:
                    return StudioUIEnvironment.DevRelease;
                case AuthEnvironment.Prod:
                    return StudioUIEnvironment.Production;
                case AuthEnvironment.Staging:
                    return StudioUIEnvironment.Staging;
                default:
                    return StudioUIEnvironment.None;
            }
        }

        private StudioUIEnvironment PlayerPrefsToStudioEnvironment()
        {
            // The saved god mode flag takes priority over the auth environment and forces None.
            if(StudioRuntimeUnity.playerPrefs.isGodModeEnabled)
            {
                return StudioUIEnvironment.None;
            }

            return AuthToStudioEnvironment(Studio2Environment.Environment);
        }

        private void ToggleGodMode()
        {
            // Saving persists the flipped flag, so PlayerPrefsToStudioEnvironment on the next line
            // and later sessions both see the new mode.
            StudioRuntimeUnity.playerPrefs.isGodModeEnabled = !StudioRuntimeUnity.playerPrefs.isGodModeEnabled;
            StudioRuntimeUnity.playerPrefs.Save();

            _environment = PlayerPrefsToStudioEnvironment();

            // Visibility is reapplied before the event fires, so subscribers already see the
            // updated isVisible values.
            UpdateHiddenItemsVisibility();

            NotificationSystem.Log("God Mode " + (StudioRuntimeUnity.playerPrefs.isGodModeEnabled ? "enabled" : "disabled"));

            onGodModeToggled?.Invoke(this, StudioRuntimeUnity.playerPrefs.isGodModeEnabled);
        }

        private void UpdateHiddenItemsVisibility()
        {
            foreach (DevelopmentFeature developmentFeature in developmentFeatures.Values)
            {
                // HasFlag is true when every bit of _environment is also set in
                // visibleEnvironment; for example hiddenSceneOptions, declared with Development,
                // is visible when _environment is Development.
                developmentFeature.isVisible.Value = developmentFeature.visibleEnvironment.HasFlag(_environment);
            }
        }

        /// <summary>
        /// Polled every frame because Input.GetKeyDown only reports the frame in which a key went
        /// down.
        /// </summary>
        private void Update()
        {
            if (CheckInputSequence())
            {
                ToggleGodMode();
            }
        }

        private bool CheckInputSequence()
        {
            if (Input.GetKeyDown(s_enableAllSequence[_sequenceIndex]))
            {
                _sequenceIndex++;
            }
            else if (Input.anyKeyDown)
            {
                _sequenceIndex = 0;
            }

            // Trace: I, D, D, Q, D raises the index to 5, which equals the array length, so the
            // sequence counts as detected and the index returns to 0 before the next frame reads
            // the array.
            _isDetected = _sequenceIndex == s_enableAllSequence.Length;

            if (_isDetected)
            {
                _sequenceIndex = 0;
            }

            return _isDetected;
        }
    }

    /// <summary>
    /// Visibility record for one UI feature: the environments it is allowed in and the current
    /// result.
    /// </summary>
    public class DevelopmentFeature
    {
        public StudioUIEnvironment visibleEnvironment = StudioUIEnvironment.Development;
        /// <summary>
        /// Set by HideFeaturesManager.UpdateHiddenItemsVisibility from visibleEnvironment.
        /// </summary>
        public EventVariable<bool> isVisible = new EventVariable<bool>();

        public DevelopmentFeature(StudioUIEnvironment vEnvironment)
        {
            visibleEnvironment = vEnvironment;
        }
    }
}
