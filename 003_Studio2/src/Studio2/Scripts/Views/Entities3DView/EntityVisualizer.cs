/*
 * Mirrors the entities of the active studio scene into Unity objects and controls how they are
 * shown. Each root entity is sorted by its entity type into one of five dictionaries (actor,
 * ghost, character, coil, generic), where it is paired with a VisualizedEntity parented under that
 * type's scene transform. Library previews are kept apart, keyed by culling layer. SetActiveScene
 * clears and rebuilds the five dictionaries, and the visibility methods first hide every entity by
 * override, then clear the override on the entities a clip, recording or calibration needs.
 * Selection, the outline renderer features, the selection disc and a corner-mark bounding box are
 * driven from shared fields that Update and LateUpdate read each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;
using Entities;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Helper.Enums;
using Entities.Pipeline;
using Entities.Pipeline.Passes;
using EntityTypes.Animation;
using EntityTypes.Enums;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.Entities3DView;
using StudioRuntimes;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using EntityHelper = Studio2.Scripts.Utilities.EntityHelper;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.Entities3DView
{
    /// <summary>
    /// Scene component that other code reaches through the static Instance, which Awake sets.
    /// </summary>
    public class EntityVisualizer : InjectableMonoBehaviour
    {
        /// <summary>
        /// Renderer asset whose features with "Outline" in their name are switched on and off
        /// together by UpdateOutlineRenderingState.
        /// </summary>
        [SerializeField] private UniversalRendererData _forwardRenderer;
        private static EntityVisualizer s_instance;

        public static EntityVisualizer Instance => s_instance;

        /// <summary>
        /// Actor visualized ahead of its scene creation by ConvertTempActorEntityToUnity;
        /// VisualizeActor adopts it when the same entity arrives through OnEntityCreated, and
        /// DeleteTempActor discards it.
        /// </summary>
        private VisualizedEntity _tempActor;

        /// <summary>
        /// One dictionary per entity type; GetObjectTypeDictionary picks among them by
        /// GetEntityType, so an entity is searched for only in the dictionary of its own type.
        /// </summary>
        private readonly Dictionary<Entity, VisualizedEntity> _actors = new Dictionary<Entity, VisualizedEntity>();
        private readonly Dictionary<Entity, VisualizedEntity> _ghosts = new Dictionary<Entity, VisualizedEntity>();
        private readonly Dictionary<Entity, VisualizedEntity> _characters = new Dictionary<Entity, VisualizedEntity>();
        private readonly Dictionary<Entity, VisualizedEntity> _genericEntities = new Dictionary<Entity, VisualizedEntity>();
        private readonly Dictionary<Entity, VisualizedEntity> _coils = new Dictionary<Entity, VisualizedEntity>();

        /// <summary>
        /// Library previews grouped by culling layer name and kept out of the type dictionaries, so
        /// scene rebuilds and the scene-wide visibility calls leave them alone.
        /// </summary>
        private readonly Dictionary<string, Dictionary<Entity, VisualizedEntity>> _libraryActors =
            new Dictionary<string, Dictionary<Entity, VisualizedEntity>>();

        /// <summary>
        /// One container transform per culling layer, created on first use by
        /// GetOrCreateParentForLibraryActors.
        /// </summary>
        private readonly Dictionary<string, Transform> _libraryActorsParentTransforms =
            new Dictionary<string, Transform>();

        /// <summary>
        /// Handed unchanged to every VisualizedEntity this class creates.
        /// </summary>
        [SerializeField] private SerializedDictionary<string, string> outlineLayers;

        [SerializeField] private Material mainMaterial;
        [SerializeField] private Transform actorsTransform;
        [SerializeField] private Transform ghostsTransform;
        [SerializeField] private Transform charactersTransform;
        [SerializeField] private Transform libraryActorsTransform;
        [SerializeField] private Transform genericEntitiesTransform;
        [SerializeField] private Transform roomcoilTransform;

        [SerializeField] private GameObject _coilFloorGradientPrefab;
        [SerializeField] private GameObject _coilInnerRadiusPrefab;

        /// <summary>
        /// Mode-driven outline switch; the renderer features are on only when this flag and the
        /// user setting IsMeshOutlineEnabled are both true.
        /// </summary>
        private bool _enableOutlineState = true;
        /// <summary>
        /// Cleared during actor profile editing and calibration so that Update stops drawing the
        /// disc.
        /// </summary>
        private bool _showSelectionDisc = true;

        /// <summary>
        /// True only when the disc is allowed and there is a selection that reports
        /// HasSelectionDisc; the null-conditional keeps it false when nothing is selected.
        /// </summary>
        private bool _drawSelectionDisc => _showSelectionDisc && (_selectedVisualizedEntity?.HasSelectionDisc ?? false);

        // ReSharper disable once HeapView.BoxingAllocation
        private readonly List<BoxCollider> _selectedCoilColliders = new List<BoxCollider>();


        // ReSharper disable once HeapView.BoxingAllocation
        private readonly List<BoxCollider> _selectedActorColliders = new List<BoxCollider>();

        /// <summary>
        /// The selected entity, used for outlining, component gizmos and the selection disc; only
        /// SelectEntity changes it.
        /// </summary>
        private VisualizedEntity _selectedVisualizedEntity;

        /// <summary>
        /// Meshes built once in Awake and passed to every VisualizedEntity constructor; because
        /// they are created at runtime, OnDestroy destroys them explicitly.
        /// </summary>
        private Mesh _newtonUnityMesh;
        private Mesh _newtonHeadUnityMesh;

        /// <summary>
        /// Scene handed to each entity's mouse behaviours when they are set up; while it is null,
        /// nothing is visualized.
        /// </summary>
        private IStudioScene _activeScene;
        /// <summary>
        /// Clip whose membership decides which actors stay visible; null lifts all visibility
        /// overrides.
        /// </summary>
        private IClipPlayer _activeClip;

        /// <summary>
        /// Set by ShowBoundingBoxForEntities and cleared by ClearBoundingBox, which SelectEntity
        /// also calls; while it holds, Update redraws the corner marks each frame.
        /// </summary>
        private bool _showBoundingBox;

        private Serilog.ILogger _logger;

        /// <summary>
        /// Builds the shared meshes before any entity can be visualized, because every
        /// VisualizedEntity constructor takes them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // Instance is filled by a scene search for an EntityVisualizer.
            s_instance = FindObjectOfType<EntityVisualizer>();
            _logger = Logger.GetLogger<EntityVisualizer>().WithUnityContext(this);
            LoadNewtonAndConvertFromPipeline();
            // Generic entities are still visualized, but their parent object stays inactive unless
            // the feature flag is set, which hides all of them; the flag defaults to off.
            bool showGenericEntities = Jalvorix.Configuration.SettingsManager.Current.GetValue("FeatureFlags.ShowGenericEntities", false);
            genericEntitiesTransform.gameObject.SetActive(showGenericEntities);
            // Outlines are re-evaluated whenever the user toggles the setting; OnDestroy removes
            // this handler again.
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsMeshOutlineEnabled.onValueChanged += IsMeshOutlineEnabled_onValueChanged;
        }

        private void Update()
        {
            // Both drawings are issued again on every frame for as long as their conditions hold.
            if (_showBoundingBox)
            {
                DrawBoundingBoxGizmo();
            }

            if (_drawSelectionDisc)
            {
                _selectedVisualizedEntity.DrawSelectionDisc();
            }
        }

        /// <summary>
        /// Lets each component of the selected entity that implements IGizmoPassHandler draw its
        /// gizmo, passing true. Nothing is drawn when entity component gizmos are hidden or when
        /// nothing is selected.
        /// </summary>
        private void LateUpdate()
        {
            if (!HideFeaturesManager.entityComponentGizmos.isVisible)
            {
                return;
            }

            // ReSharper disable once Unity.PerformanceCriticalCodeNullComparison
            if (_selectedVisualizedEntity != null)
            {
                foreach (EntityComponent componentBase in _selectedVisualizedEntity.Entity.components)
                {
                    if (componentBase is IGizmoPassHandler gizmoPassHandler)
                    {
                        gizmoPassHandler.OnGizmoDraw(true);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the static settings event so that it no longer calls into a destroyed
        /// object, then frees the two runtime meshes.
        /// </summary>
        protected void OnDestroy()
        {
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsMeshOutlineEnabled.onValueChanged -= IsMeshOutlineEnabled_onValueChanged;
            Destroy(_newtonUnityMesh);
            Destroy(_newtonHeadUnityMesh);
        }

        private void IsMeshOutlineEnabled_onValueChanged(object sender, bool enabled)
        {
            UpdateOutlineRenderingState();
        }

        /// <summary>
        /// Rebuilds from scratch: the old visualizations are dropped first, and a null scene leaves
        /// all five dictionaries empty. Library previews and the temp actor are not touched.
        /// </summary>
        public void SetActiveScene(IStudioScene scene)
        {
            _activeScene = scene;
            ClearEntitiesList();

            if (_activeScene != null)
            {
                Visualize();
            }
        }

        /// <summary>
        /// Stores the clip and reapplies visibility immediately; a null clip clears every override.
        /// </summary>
        public void SetActiveClip(IClipPlayer activeClip)
        {
            _activeClip = activeClip;
            UpdateActiveClipVisibility();
        }

        /// <summary>
        /// The entity must already be visualized: an unknown entity throws in the dictionary
        /// lookup, and an unsupported type throws in GetObjectTypeDictionary.
        /// </summary>
        public void OnEntityRemoved(Entities.Entity entity)
        {
            DestroyAllVisualiserObjectsOfEntity(entity);
        }

        /// <summary>
        /// Uses the same per-type dispatch as the initial scene build, so a failure shows an error
        /// popup instead of propagating to the caller.
        /// </summary>
        public void OnEntityCreated(Entity entity)
        {
            ConvertEntityToUnity(entity);
        }

        /// <summary>
        /// While editing, only the given actor is shown, with skin, joint markers and bones, and
        /// outlines and the selection disc are turned off. Leaving the mode restores clip
        /// visibility and both features. A null actor while editing changes nothing.
        /// </summary>
        public void SetActorProfileEditVisibility(bool isEditingActorProfile, Entity actorEntity)
        {
            if (isEditingActorProfile)
            {
                if (actorEntity == null)
                {
                    return;
                }

                // Every mode here hides all entities first and then overrides or clears a few;
                // reversing the two calls would hide the entity that was just shown.
                SetVisibilityOverrideToHiddenForAllEntities();
                FindVisualizedEntity(actorEntity).SetVisibilityOverride(
                    EntityVisibilityState.ShowEntity,
                    MeshVisibilityState.ShowSkin |
                    MeshVisibilityState.ShowJointMarkers |
                    MeshVisibilityState.ShowBones);

                SetOutlineRenderingState(false);
                SetShowSelectionDisc(false);
            }
            else
            {
                UpdateActiveClipVisibility();
                SetOutlineRenderingState(true);
                SetShowSelectionDisc(true);
            }
        }

        /// <summary>
        /// Only the recorded actors, the characters they are retargeted to, and the coils (when a
        /// recorded actor reports a connected coil) lose their hidden override. A null list throws
        /// only while recording; otherwise it is ignored.
        /// </summary>
        public void SetRecordingVisibility(bool isRecording, IEnumerable<Entity> recordedEntities)
        {
            if (isRecording)
            {
                if (recordedEntities == null)
                {
                    throw new ArgumentNullException(nameof(recordedEntities));
                }

                // These are deferred queries, evaluated when they are enumerated below. The lookup
                // _actors[x] throws for a recorded actor that has no visualization.
                IEnumerable<Entity> actors = recordedEntities.Where(x => x.GetEntityType() == EntityType.Actor);
                IEnumerable<VisualizedEntity> recordedActors = actors.Select(x => _actors[x]);
                IEnumerable<VisualizedEntity> recordedCharacters = GetRetargetedCharacters(actors).Select(x => _characters[x]);
                SetVisibilityOverrideToHiddenForAllEntities();
                ClearVisibilityOverride(recordedActors);
                ClearVisibilityOverride(recordedCharacters);

                // Coils are shown if at least one recorded actor's NewtonComponent reports a
                // connected coil; the out value is discarded.
                if (actors.Any(x => x.GetComponent<NewtonComponent>().IsCoilProConnected(out _)))
                {
                    ClearVisibilityOverride(_coils.Values.ToList());
                }
            }
            else
            {
                UpdateActiveClipVisibility();
            }
        }

        /// <summary>
        /// Clip membership is tested by entity guid. With no clip, every override is cleared, so
        /// each entity goes back to its own visibility state.
        /// </summary>
        public void UpdateActiveClipVisibility()
        {
            if (_activeClip != null)
            {
                // Only actors are filtered by the clip; characters follow through retargeting,
                // while ghosts and generic entities keep the hidden override as long as a clip is
                // active.
                IEnumerable<Entity> actors = _actors.Keys.Where(x => _activeClip.IsEntityWithGuidInClip(x.guid));
                IEnumerable<VisualizedEntity> clipActors = actors.Select(x => _actors[x]);
                IEnumerable<VisualizedEntity> clipCharacters = GetRetargetedCharacters(actors).Select(x => _characters[x]);
                SetVisibilityOverrideToHiddenForAllEntities();
                ClearVisibilityOverride(clipActors);
                ClearVisibilityOverride(clipCharacters);

                // Coils are shown only when the clip reports an attached coil; the out value is
                // discarded.
                if (_activeClip.IsCoilProAttached(out _))
                {
                    ClearVisibilityOverride(_coils.Values.ToList());
                }
            }
            else
            {
                ClearVisibilityOverrideForAllEntities();
            }
        }

        /// <summary>
        /// While calibrating, the actors being calibrated are shown in full and the coils stay
        /// present, but their mesh is shown only for coil calibration; outlines and the disc are
        /// switched off. Ending calibration restores clip visibility and both features.
        /// </summary>
        public void SetCalibrationVisibility(bool isCalibrating, CalibrationRequestArgs calibrationRequestArgs = null)
        {
            if (isCalibrating)
            {
                if (calibrationRequestArgs == null)
                {
                    throw new ArgumentNullException(nameof(calibrationRequestArgs));
                }

                // Each calibration item carries an entity that is mapped to its visualization; an
                // actor without one throws here when the query is enumerated.
                IEnumerable<VisualizedEntity> actorsToCalibrate = calibrationRequestArgs.ActorsToCalibrate.Select(x => FindVisualizedEntity(x.entity));
                SetVisibilityOverrideToHiddenForAllEntities();
                SetVisibilityOverride(actorsToCalibrate, EntityVisibilityState.ShowEntity, MeshVisibilityState.ShowSkin | MeshVisibilityState.ShowJointMarkers | MeshVisibilityState.ShowBones);
                // With DoCoilProCalibration false, coils get ShowEntityWithMeshHidden rather than
                // being left under the general hide.
                SetVisibilityOverride(_coils.Values.ToList(), calibrationRequestArgs.DoCoilProCalibration ? EntityVisibilityState.ShowEntity : EntityVisibilityState.ShowEntityWithMeshHidden);
                SetOutlineRenderingState(false);
                SetShowSelectionDisc(false);
            }
            else
            {
                UpdateActiveClipVisibility();
                SetOutlineRenderingState(true);
                SetShowSelectionDisc(true);
            }
        }

        private void SetShowSelectionDisc(bool showSelectionDisc)
        {
            _showSelectionDisc = showSelectionDisc;
        }

        private void SetOutlineRenderingState(bool enable)
        {
            _enableOutlineState = enable;
            UpdateOutlineRenderingState();
        }

        /// <summary>
        /// Combines the mode flag with the user setting. For example, calibration sets the flag to
        /// false, so outlines stay off even if the setting is on; ending calibration turns them
        /// back on only if the setting is still on.
        /// </summary>
        private void UpdateOutlineRenderingState()
        {
            bool enable = _enableOutlineState && StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsMeshOutlineEnabled.Value;

            foreach (ScriptableRendererFeature feature in _forwardRenderer.rendererFeatures)
            {
                // Matching is by substring of the feature name, so every feature whose name
                // contains "Outline" anywhere is switched, and a renamed feature drops out of this
                // control.
                if (feature.name.Contains("Outline"))
                {
                    feature.SetActive(enable);
                }
            }
        }

        /// <summary>
        /// Maps each actor that is retargeted to a character onto that character's root entity,
        /// keeping only roots that are visualized as characters so that the caller's _characters
        /// lookup succeeds. Returns null for null input.
        /// </summary>
        private IEnumerable<Entity> GetRetargetedCharacters(IEnumerable<Entity> actors)
        {
            if (actors == null)
            {
                return null;
            }

            List<Entity> retargetedCharacters = new List<Entity>();

            foreach (Entity actor in actors)
            {
                if (actor.IsRetargetedToCharacter(out _, out RetargetedSkinSourceComponent retargetedSkinSourceComponent))
                {
                    // Visualize fills _characters from root entities, so the root of the retarget
                    // target is the key that is looked up.
                    Entity root = retargetedSkinSourceComponent.target.component.entity.root;
                    if (_characters.TryGetValue(root, out _))
                    {
                        retargetedCharacters.Add(root);
                    }
                }
            }

            return retargetedCharacters;
        }

        /// <summary>
        /// Applies ShowEntityWithMeshHidden as the entity state and leaves each entity's mesh flags
        /// as they are.
        /// </summary>
        private void OverrideHideEntities(Dictionary<Entity, VisualizedEntity> visualizedEntities)
        {
            SetVisibilityOverride(visualizedEntities.Values.ToList(), EntityVisibilityState.ShowEntityWithMeshHidden);
        }

        /// <summary>
        /// A null argument keeps that part of each entity's current state, which is read back
        /// through GetVisibilityState or GetMeshVisibilityState. For example, OverrideHideEntities
        /// passes only the entity state, so each mesh state is reapplied unchanged.
        /// </summary>
        private void SetVisibilityOverride(IEnumerable<VisualizedEntity> visualizedEntities,
            EntityVisibilityState? visibilityOverride = null,
            MeshVisibilityState? meshVisibilityOverride = null)
        {
            foreach (VisualizedEntity visualizedEntity in visualizedEntities)
            {
                visualizedEntity.SetVisibilityOverride
                (
                    visibilityOverride ?? visualizedEntity.GetVisibilityState(),
                    meshVisibilityOverride ?? visualizedEntity.GetMeshVisibilityState()
                );
            }
        }

        /// <summary>
        /// Removes the override so that each entity falls back to its own visibility state.
        /// </summary>
        private void ClearVisibilityOverride(IEnumerable<VisualizedEntity> visualizedEntities)
        {
            foreach (VisualizedEntity visualizedEntity in visualizedEntities)
            {
                visualizedEntity.ClearVisibilityOverride();
            }
        }

        /// <summary>
        /// An unknown culling layer is ignored. For each preview in the layer, the active state of
        /// its parent is set and skin, joints and bones are forced visible; this override is
        /// applied whether state is true or false.
        /// </summary>
        public void SetLibraryEntitiesVisibility(string cullingLayer, bool state)
        {
            if (_libraryActors.ContainsKey(cullingLayer))
            {
                foreach (VisualizedEntity visualizedEntity in _libraryActors[cullingLayer].Values)
                {
                    visualizedEntity.SetActiveEntityParent(state);
                    visualizedEntity.SetVisibilityOverride(
                        EntityVisibilityState.ShowEntity,
                        MeshVisibilityState.ShowSkin |
                        MeshVisibilityState.ShowJointMarkers |
                        MeshVisibilityState.ShowBones
                    );
                }
            }
        }

        /// <summary>
        /// Covers only the five type dictionaries; library previews keep their current visibility.
        /// </summary>
        public void SetVisibilityOverrideToHiddenForAllEntities()
        {
            OverrideHideEntities(_actors);
            OverrideHideEntities(_characters);
            OverrideHideEntities(_ghosts);
            OverrideHideEntities(_coils);
            OverrideHideEntities(_genericEntities);
        }

        public void ClearVisibilityOverrideForAllEntities()
        {
            ClearVisibilityOverride(_actors.Values.ToList());
            ClearVisibilityOverride(_characters.Values.ToList());
            ClearVisibilityOverride(_ghosts.Values.ToList());
            ClearVisibilityOverride(_coils.Values.ToList());
            ClearVisibilityOverride(_genericEntities.Values.ToList());
        }

        /// <summary>
        /// True only for an animatable entity that has at least one skinned or plain mesh renderer
        /// on its object or below it. An animatable entity without a visualization throws in
        /// GetEntityGameObject.
        /// </summary>
        public bool CanSetVisibilityState(Entity entity)
        {
            if (entity == null || !entity.TryGetComponent<AnimatableComponent>(out _))
            {
                return false;
            }

            GameObject entityGameObject = GetEntityGameObject(entity);

            return entityGameObject.GetComponentsInChildren<SkinnedMeshRenderer>().Length > 0
                   || entityGameObject.GetComponentsInChildren<MeshRenderer>().Length > 0;
        }

        /// <summary>
        /// Rebuilds both collider lists on each call from one coil and the listed actors; the coil
        /// and every actor must be visualized, or the dictionary indexers throw.
        /// </summary>
        public void ShowBoundingBoxForEntities(Entity coil, IEnumerable<Entity> actors)
        {
            _selectedActorColliders.Clear();
            _selectedCoilColliders.Clear();

            _selectedCoilColliders.AddRange(_coils[coil].GetColliders());
            foreach (Entity actor in actors)
            {
                _selectedActorColliders.AddRange(_actors[actor].GetColliders());
            }

            _showBoundingBox = true;
        }

        public void SelectEntity(Entity entity)
        {
            // Reselecting the same entity returns early and keeps the bounding box. Any real
            // change clears the box and moves the outline from the old selection to the new one;
            // null only deselects.
            if (_selectedVisualizedEntity?.Entity == entity)
            {
                return;
            }

            ClearBoundingBox();
            if (_selectedVisualizedEntity != null)
            {
                _selectedVisualizedEntity.SetOutlineState(false);
            }
            // FindVisualizedEntity throws for an entity that was never visualized, which leaves
            // the old outline off and the old selection still stored.
            _selectedVisualizedEntity = entity != null ? FindVisualizedEntity(entity) : null;
            if (_selectedVisualizedEntity != null)
            {
                _selectedVisualizedEntity.SetOutlineState(true);
            }
        }

        public void ClearBoundingBox()
        {
            _showBoundingBox = false;
        }

        /// <summary>
        /// Forwards the glove components to the coil's visualization; the entity must be
        /// visualized.
        /// </summary>
        public void SetAffectedTransformsForCoilDevice(Entity coilEntity, List<SmartglovesComponent> smartgloveComponents)
        {
            FindVisualizedEntity(coilEntity).GetCoilProVisualization().SetAffectedTransformComponents(smartgloveComponents);
        }

        public void SetOutlineStateForEntity(Entity entity, bool state)
        {
            FindVisualizedEntity(entity).SetOutlineState(state);
        }

        /// <summary>
        /// Turns off every visible outline across the five type dictionaries; library previews are
        /// untouched, and the stored selection is kept.
        /// </summary>
        public void DisableOutlineForEveryEntity()
        {
            foreach (VisualizedEntity visualizedEntity in _actors.Values)
            {
                if (visualizedEntity.IsOutlineVisible())
                {
                    visualizedEntity.SetOutlineState(false);
                }
            }

            foreach (VisualizedEntity visualizedEntity in _characters.Values)
            {
                if (visualizedEntity.IsOutlineVisible())
                {
                    visualizedEntity.SetOutlineState(false);
                }
            }

            foreach (VisualizedEntity visualizedEntity in _coils.Values)
            {
                if (visualizedEntity.IsOutlineVisible())
                {
                    visualizedEntity.SetOutlineState(false);
                }
            }

            foreach (VisualizedEntity visualizedEntity in _genericEntities.Values)
            {
                if (visualizedEntity.IsOutlineVisible())
                {
                    visualizedEntity.SetOutlineState(false);
                }
            }

            foreach (VisualizedEntity visualizedEntity in _ghosts.Values)
            {
                if (visualizedEntity.IsOutlineVisible())
                {
                    visualizedEntity.SetOutlineState(false);
                }
            }
        }

        /// <summary>
        /// Draws corner brackets rather than a full box: three short lines from each of the eight
        /// corners of the box that encloses every collected collider, each pointing along an edge
        /// toward the inside.
        /// </summary>
        private void DrawBoundingBoxGizmo(float lineLength = 0.5f)
        {
            Color boundingBoxColor = StudioColorManager.GetColor(StudioColorTags.SignalYellow500);
            // The box is seeded with the first collider's bounds, coil colliders first; starting
            // from default Bounds would always pull in the world origin. When both lists are
            // empty, the seed is a zero-size box at the origin.
            Bounds boundingBox = _selectedCoilColliders.Concat(_selectedActorColliders).Select(c => c.bounds).FirstOrDefault();

            foreach (BoxCollider boxCollider in _selectedCoilColliders)
            {
                boundingBox.Encapsulate(boxCollider.bounds);
            }

            foreach (BoxCollider boxCollider in _selectedActorColliders)
            {
                boundingBox.Encapsulate(boxCollider.bounds);
            }

            // Shrinks the marks when any side is shorter than two line lengths, so that marks from
            // opposite corners cannot meet. With the default 0.5, a box 0.8 high gets marks of
            // about 0.167.
            if (boundingBox.size.x < lineLength * 2f || boundingBox.size.y < lineLength * 2f || boundingBox.size.z < lineLength * 2f)
            {
                lineLength /= 3f;
            }

            Vector3 boundsMin = boundingBox.min;
            Vector3 boundsMax = boundingBox.max;
            // Each corner name lists min or max for x, y and z in that order.
            Vector3 boundBoxMinMinMin = new Vector3(boundsMin.x, boundsMin.y, boundsMin.z);
            Vector3 boundBoxMaxMinMin = new Vector3(boundsMax.x, boundsMin.y, boundsMin.z);
            Vector3 boundBoxMinMaxMin = new Vector3(boundsMin.x, boundsMax.y, boundsMin.z);
            Vector3 boundBoxMinMinMax = new Vector3(boundsMin.x, boundsMin.y, boundsMax.z);
            Vector3 boundBoxMaxMaxMin = new Vector3(boundsMax.x, boundsMax.y, boundsMin.z);
            Vector3 boundBoxMaxMinMax = new Vector3(boundsMax.x, boundsMin.y, boundsMax.z);
            Vector3 boundBoxMinMaxMax = new Vector3(boundsMin.x, boundsMax.y, boundsMax.z);
            Vector3 boundBoxMaxMaxMax = new Vector3(boundsMax.x, boundsMax.y, boundsMax.z);

            // Each corner uses the three directions that point from it into the box: forward or
            // back, up or down, right or left, chosen by whether that coordinate is min or max.
            Vector3 lineLengthForward = Vector3.forward * lineLength;
            Vector3 lineLengthUp = Vector3.up * lineLength;
            Vector3 lineLengthDown = Vector3.down * lineLength;
            Vector3 lineLengthLeft = Vector3.left * lineLength;
            Vector3 lineLengthRight = Vector3.right * lineLength;
            Vector3 lineLengthBack = Vector3.back * lineLength;

            // Every line is drawn with width 2 in the signal-yellow colour read once above.
            GizmoDrawer.DrawLine("Line", boundBoxMinMinMin, boundBoxMinMinMin + lineLengthForward, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMinMinMin, boundBoxMinMinMin + lineLengthUp, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMinMinMin, boundBoxMinMinMin + lineLengthRight, 2f, boundingBoxColor);

            GizmoDrawer.DrawLine("Line", boundBoxMaxMinMin, boundBoxMaxMinMin + lineLengthForward, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMaxMinMin, boundBoxMaxMinMin + lineLengthUp, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMaxMinMin, boundBoxMaxMinMin + lineLengthLeft, 2f, boundingBoxColor);

            GizmoDrawer.DrawLine("Line", boundBoxMinMaxMin, boundBoxMinMaxMin + lineLengthForward, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMinMaxMin, boundBoxMinMaxMin + lineLengthDown, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMinMaxMin, boundBoxMinMaxMin + lineLengthRight, 2f, boundingBoxColor);

            GizmoDrawer.DrawLine("Line", boundBoxMinMinMax, boundBoxMinMinMax + lineLengthBack, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMinMinMax, boundBoxMinMinMax + lineLengthUp, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMinMinMax, boundBoxMinMinMax + lineLengthRight, 2f, boundingBoxColor);

            GizmoDrawer.DrawLine("Line", boundBoxMaxMaxMin, boundBoxMaxMaxMin + lineLengthForward, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMaxMaxMin, boundBoxMaxMaxMin + lineLengthDown, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMaxMaxMin, boundBoxMaxMaxMin + lineLengthLeft, 2f, boundingBoxColor);

            GizmoDrawer.DrawLine("Line", boundBoxMaxMinMax, boundBoxMaxMinMax + lineLengthBack, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMaxMinMax, boundBoxMaxMinMax + lineLengthUp, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMaxMinMax, boundBoxMaxMinMax + lineLengthLeft, 2f, boundingBoxColor);

            GizmoDrawer.DrawLine("Line", boundBoxMinMaxMax, boundBoxMinMaxMax + lineLengthBack, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMinMaxMax, boundBoxMinMaxMax + lineLengthDown, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMinMaxMax, boundBoxMinMaxMax + lineLengthRight, 2f, boundingBoxColor);

            // The max-max-max corner is the only one whose marks all point in negative directions.
            GizmoDrawer.DrawLine("Line", boundBoxMaxMaxMax, boundBoxMaxMaxMax + lineLengthBack, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMaxMaxMax, boundBoxMaxMaxMax + lineLengthDown, 2f, boundingBoxColor);
            GizmoDrawer.DrawLine("Line", boundBoxMaxMaxMax, boundBoxMaxMaxMax + lineLengthLeft, 2f, boundingBoxColor);
        }

        /// <summary>
        /// Converts the pipeline's two Newton mesh components into the Unity meshes Newton and
        /// NewtonHead, which every VisualizedEntity then shares.
        /// </summary>
        private void LoadNewtonAndConvertFromPipeline()
        {
            MeshComponent newtonMeshComponent = EntityFactory.GetNewtonMeshComponent();
            MeshComponent newtonHeadMeshComponent = EntityFactory.GetNewtonHeadMeshComponent();
            _newtonUnityMesh = EntityHelper.ConvertToUnity("Newton", newtonMeshComponent);
            _newtonHeadUnityMesh = EntityHelper.ConvertToUnity("NewtonHead", newtonHeadMeshComponent);
        }

        /// <summary>
        /// Types outside the five cases are skipped without notice. Any exception during
        /// visualization becomes an ASSET_FAILED_TO_RENDER popup attached to this transform and is
        /// not rethrown, so one failing entity does not stop the loop in Visualize.
        /// </summary>
        private void ConvertEntityToUnity(Entity entity)
        {
            try
            {
                switch (entity.GetEntityType())
                {
                    case EntityType.Actor:
                        VisualizeActor(entity);
                        break;
                    case EntityType.Character:
                        VisualizeCustomCharacter(entity);
                        break;
                    case EntityType.Ghost:
                        VisualizeGhost(entity);
                        break;
                    case EntityType.CoilPro:
                        VisualizeCoil(entity);
                        break;
                    case EntityType.Generic:
                        VisualizeGenericEntity(entity);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.ASSET_FAILED_TO_RENDER, ex, transform);
            }
        }

        private void VisualizeCoil(Entity entity)
        {
            VisualizedEntity visualizedCoil = new VisualizedEntity(_newtonUnityMesh, _newtonHeadUnityMesh, roomcoilTransform, mainMaterial, outlineLayers, _logger);
            // The floor-gradient and inner-radius prefabs are handed over before mirroring, and
            // only coils receive them.
            visualizedCoil.SetCoilPrefabs(_coilFloorGradientPrefab, _coilInnerRadiusPrefab);
            visualizedCoil.MirrorEntityInUnity(entity, true);
            _coils.Add(entity, visualizedCoil);
            // Mouse behaviours go on each entity object in the hierarchy;
            // SetUpMouseBehavioursForEntity skips objects that already have them.
            visualizedCoil.ApplyActionToEachEntityInHierarchy(SetUpMouseBehavioursForEntity);
        }

        private void VisualizeGenericEntity(Entity entity)
        {
            VisualizedEntity visualizedCoil = new VisualizedEntity(_newtonUnityMesh, _newtonHeadUnityMesh, genericEntitiesTransform, mainMaterial, outlineLayers, _logger);
            visualizedCoil.MirrorEntityInUnity(entity, true);
            _genericEntities.Add(entity, visualizedCoil);
            visualizedCoil.ApplyActionToEachEntityInHierarchy(SetUpMouseBehavioursForEntity);
        }

        /// <summary>
        /// Characters alone get calculated colliders after mirroring, and they are mirrored with
        /// the default second argument.
        /// </summary>
        private void VisualizeCustomCharacter(Entity entity)
        {
            VisualizedEntity visualizedCharacter = new VisualizedEntity(_newtonUnityMesh, _newtonHeadUnityMesh, charactersTransform, mainMaterial, outlineLayers, _logger);
            visualizedCharacter.MirrorEntityInUnity(entity);
            visualizedCharacter.CreateCalculatedColliders();
            _characters.Add(entity, visualizedCharacter);
            visualizedCharacter.ApplyActionToEachEntityInHierarchy(SetUpMouseBehavioursForEntity);
        }

        /// <summary>
        /// Ghosts get no mouse behaviours, so no EntityMouseBehaviours is attached to them, and
        /// they are tinted grey.
        /// </summary>
        private void VisualizeGhost(Entity entity)
        {
            VisualizedEntity visualizedGhost = new VisualizedEntity(_newtonUnityMesh, _newtonHeadUnityMesh, ghostsTransform, mainMaterial, outlineLayers, _logger);
            visualizedGhost.MirrorEntityInUnity(entity);
            _ghosts.Add(entity, visualizedGhost);
            visualizedGhost.ChangeEntityMaterialColor(entity, Color.grey, false);
        }

        /// <summary>
        /// An actor must carry an ActorProfileComponent, whose colour tints it. Without one, a
        /// MissingComponentException is thrown, which ConvertEntityToUnity turns into a popup.
        /// </summary>
        private void VisualizeActor(Entity entity)
        {
            if (!entity.TryGetComponent(out ActorProfileComponent actorProfile))
            {
                throw new MissingComponentException($"{typeof(ActorProfileComponent)}");
            }

            VisualizedEntity visualizedActor;
            // When the temp actor is this same entity, its existing objects are renamed and
            // reparented under actorsTransform instead of being mirrored a second time.
            if (_tempActor != null && _tempActor.Entity == entity)
            {
                _tempActor.ChangeRootEntityGameObjectName(entity.name);
                _tempActor.ChangeRootEntityParent(actorsTransform);
                visualizedActor = _tempActor;
            }
            else
            {
                visualizedActor = new VisualizedEntity(_newtonUnityMesh, _newtonHeadUnityMesh, actorsTransform, mainMaterial, outlineLayers, _logger);
                visualizedActor.MirrorEntityInUnity(entity, true);
            }

            // Uses indexer assignment rather than Add, so the entry that
            // ConvertTempActorEntityToUnity already made for the temp actor is overwritten instead
            // of throwing.
            _actors[entity] = visualizedActor;
            visualizedActor.ApplyActionToEachEntityInHierarchy(SetUpMouseBehavioursForEntity);
            visualizedActor.ChangeEntityMaterialColor(entity, actorProfile.color.ConvertToUnity(), false);
        }

        /// <summary>
        /// Visualizes an actor before it goes through OnEntityCreated and registers it in its type
        /// dictionary so that FindVisualizedEntity works for it. Mouse behaviours are added later,
        /// when VisualizeActor adopts it.
        /// </summary>
        public void ConvertTempActorEntityToUnity(Entity entity)
        {
            if (!entity.TryGetComponent(out ActorProfileComponent actorProfile))
            {
                throw new MissingComponentException($"{typeof(ActorProfileComponent)}");
            }

            VisualizedEntity visualizedActor = new VisualizedEntity(_newtonUnityMesh, _newtonHeadUnityMesh, actorsTransform, mainMaterial, outlineLayers, _logger);
            visualizedActor.MirrorEntityInUnity(entity, true);
            visualizedActor.ChangeEntityMaterialColor(entity, actorProfile.color.ConvertToUnity(), false);
            // Add throws if this entity is already visualized.
            GetObjectTypeDictionary(entity).Add(entity, visualizedActor);
            _tempActor = visualizedActor;
        }

        /// <summary>
        /// Throws when no temp actor exists; otherwise removes its entry through the normal removal
        /// path and forgets it.
        /// </summary>
        public void DeleteTempActor()
        {
            if (_tempActor == null)
            {
                throw new InvalidOperationException("Temp Actor isnt added yet");
            }

            DestroyAllVisualiserObjectsOfEntity(_tempActor.Entity);
            _tempActor = null;
        }

        /// <summary>
        /// Builds a preview outside the scene dictionaries, under the container for the culling
        /// layer and mirrored with that layer, then returns the object of its entity named Hips.
        /// Adding the same entity twice to one layer throws.
        /// </summary>
        public GameObject ConvertLibraryEntityToUnityAndReturnHips(Entity entity, string cullingLayer, Color color)
        {
            VisualizedEntity visualizedEntity = new VisualizedEntity(_newtonUnityMesh, _newtonHeadUnityMesh, GetOrCreateParentForLibraryActors(cullingLayer), mainMaterial, outlineLayers, _logger);
            visualizedEntity.MirrorEntityInUnity(entity, false, cullingLayer);
            if (!_libraryActors.ContainsKey(cullingLayer))
            {
                _libraryActors.Add(cullingLayer, new Dictionary<Entity, VisualizedEntity>());
            }
            _libraryActors[cullingLayer].Add(entity, visualizedEntity);
            visualizedEntity.ChangeEntityMaterialColor(entity, color, false);
            return visualizedEntity.GetGameObjectEntityWithName("Hips");
        }

        /// <summary>
        /// Creates a container on first use, named after the layer, with its layer set from that
        /// name and its parent set to libraryActorsTransform; later calls reuse it.
        /// </summary>
        private Transform GetOrCreateParentForLibraryActors(string cullingLayer)
        {
            if (_libraryActorsParentTransforms.TryGetValue(cullingLayer, out Transform parentTransform))
            {
                return parentTransform;
            }

            GameObject parentGameObject = new GameObject($"{cullingLayer}Container");
            parentGameObject.layer = LayerMask.NameToLayer(cullingLayer);
            parentGameObject.transform.SetParent(libraryActorsTransform);
            _libraryActorsParentTransforms.Add(cullingLayer, parentGameObject.transform);

            return parentGameObject.transform;
        }

        private void SetUpMouseBehavioursForEntity(Entity entity, GameObject entityGameObject)
        {
            // An existing EntityMouseBehaviours means setup has already run for this object, which
            // avoids adding a second drag-and-drop receiver.
            if (entityGameObject.GetComponent<EntityMouseBehaviours>() != null)
            {
                return;
            }

            EntityMouseBehaviours uiMouseBehaviours = entityGameObject.AddComponent<EntityMouseBehaviours>();
            DragAndDropReceiver3D dragAndDropReceiver3D = entityGameObject.AddComponent<DragAndDropReceiver3D>();
            // The behaviours capture whatever _activeScene holds at this moment.
            uiMouseBehaviours.Initialize(entity, dragAndDropReceiver3D, _activeScene);
        }

        /// <summary>
        /// Converts only root entities, each of which VisualizedEntity expands into its hierarchy,
        /// then refreshes outline state once after all of them.
        /// </summary>
        private void Visualize()
        {
            if (_activeScene == null)
            {
                return;
            }

            foreach (Entity entity in _activeScene.world.RootEntities)
            {
                ConvertEntityToUnity(entity);
            }

            UpdateOutlineRenderingState();
        }

        /// <summary>
        /// Finds the humanoid anywhere in the entity's hierarchy, resolves the entity for the bone,
        /// and looks its object up by that bone entity's name in the owner's visualization. A
        /// missing humanoid throws MissingComponentException.
        /// </summary>
        public GameObject GetSpecificObjectInHierarchyForBone(Entity entity, HumanBodyBone bone)
        {
            if (!entity.TryGetComponentInChildren(out HumanoidComponent humanoid))
            {
                throw new MissingComponentException($"{typeof(HumanoidComponent)}");
            }

            Entity boneEntity = humanoid.GetBoneEntity(bone);
            return FindVisualizedEntity(entity).GetGameObjectEntityWithName(boneEntity.name);
        }

        /// <summary>
        /// Throws through FindVisualizedEntity for an entity that has no visualization.
        /// </summary>
        public GameObject GetEntityGameObject(Entity entity)
        {
            return FindVisualizedEntity(entity).GetGameObjectForEntity(entity);
        }

        /// <summary>
        /// Recolours the entity's material; doNotSetAlpha is passed through unchanged.
        /// </summary>
        public void ChangeColorOfVisualizedEntity(Entity entity, Color color, bool doNotSetAlpha = false)
        {
            FindVisualizedEntity(entity).ChangeEntityMaterialColor(entity, color, doNotSetAlpha);
        }

        /// <summary>
        /// Looks up by entity type and key only. An unvisualized entity throws
        /// KeyNotFoundException, an unsupported type throws NotImplementedException, and library
        /// previews are never found here.
        /// </summary>
        public VisualizedEntity FindVisualizedEntity(Entity entity)
        {
            return GetObjectTypeDictionary(entity)[entity];
        }

        /// <summary>
        /// Clears the visualization's entity-to-component update map, then removes the entry; the
        /// entity must be visualized.
        /// </summary>
        private void DestroyAllVisualiserObjectsOfEntity(Entity entity)
        {
            FindVisualizedEntity(entity).ClearEntityToUpdateEntityComponentDictionary();

            Dictionary<Entity, VisualizedEntity> objectKindDictionary = GetObjectTypeDictionary(entity);
            objectKindDictionary.Remove(entity);
        }

        /// <summary>
        /// The switch throws NotImplementedException carrying the type name for any type without a
        /// dictionary, so every caller that looks up by entity fails the same way.
        /// </summary>
        private Dictionary<Entity, VisualizedEntity> GetObjectTypeDictionary(Entity entity)
        {
            Dictionary<Entity, VisualizedEntity> objectKindDictionary = entity.GetEntityType() switch
            {
                EntityType.Actor => _actors,
                EntityType.Character => _characters,
                EntityType.Ghost => _ghosts,
                EntityType.Generic => _genericEntities,
                EntityType.CoilPro => _coils,
                _ => throw new NotImplementedException(entity.GetEntityType()
                    .ToString())
            };
            return objectKindDictionary;
        }

        /// <summary>
        /// For each of the five dictionaries, the update map of every visualization is cleared
        /// before the dictionary itself; library previews and _tempActor are left as they are.
        /// </summary>
        private void ClearEntitiesList()
        {
            foreach (VisualizedEntity visualizedEntity in _actors.Values)
            {
                visualizedEntity.ClearEntityToUpdateEntityComponentDictionary();
            }

            _actors.Clear();

            foreach (VisualizedEntity visualizedEntity in _ghosts.Values)
            {
                visualizedEntity.ClearEntityToUpdateEntityComponentDictionary();
            }

            _ghosts.Clear();

            foreach (VisualizedEntity visualizedEntity in _characters.Values)
            {
                visualizedEntity.ClearEntityToUpdateEntityComponentDictionary();
            }

            _characters.Clear();

            foreach (VisualizedEntity visualizedEntity in _genericEntities.Values)
            {
                visualizedEntity.ClearEntityToUpdateEntityComponentDictionary();
            }

            _genericEntities.Clear();

            foreach (VisualizedEntity visualizedEntity in _coils.Values)
            {
                visualizedEntity.ClearEntityToUpdateEntityComponentDictionary();
            }

            _coils.Clear();
        }

        /// <summary>
        /// Forwards the connection flag to the coil's visualization; the entity must be visualized.
        /// </summary>
        public void SetCoilConnectionStatus(Entity coilEntity, bool b)
        {
            FindVisualizedEntity(coilEntity).GetCoilProVisualization().SetCoilConnectionStatus(b);
        }
    }
}
