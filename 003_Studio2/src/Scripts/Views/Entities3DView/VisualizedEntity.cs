/*
 * Mirrors one root entity and its whole hierarchy into Unity GameObjects, renderers, materials and
 * textures, and keeps their visibility, outline layer and colour in step with the entity data.
 * MirrorEntityInUnity must run first: it caches the root's transform, animatable and coil
 * components, registers property watches with the entity world, and builds one GameObject with an
 * UpdateEntityComponent per entity in two passes, all objects before any mesh. The
 * entity-to-UpdateEntityComponent dictionary is the shared state that the getter, material,
 * outline, collider and visibility methods all walk. Visibility is an override when one is set,
 * otherwise the animatable component's value, otherwise a default; world change events and the
 * override setters both end in ApplyVisibilityState. ClearEntityToUpdateEntityComponentDictionary
 * undoes the registrations and destroys the GameObjects, textures and converted meshes it created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Entities;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Components.Material;
using Entities.Enumerators;
using Entities.Extensions;
using Entities.Helper;
using Entities.Helper.Enums;
using Entities.Persistence.IWorld;
using EntityTypes.Animation;
using EntityTypes.Texture;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Utilities;
using UnityEngine;
using Component = UnityEngine.Component;
using SkinnedMeshRenderer = UnityEngine.SkinnedMeshRenderer;
using MaterialComponent = Entities.Components.Material.MaterialComponent;
using ILogger = Serilog.ILogger;

namespace Studio2.Scripts.Views.Entities3DView
{
    public class VisualizedEntity
    {
        /// <summary>
        /// Root entity set by MirrorEntityInUnity; it is null before that call, so
        /// ChangeRootEntityParent, DrawSelectionDisc and CreateCalculatedColliders need the mirror
        /// step first.
        /// </summary>
        public Entity Entity { get; private set; }
        /// <summary>
        /// True only when the root's entity type is listed in s_entityTypesWithSelectionDisc.
        /// </summary>
        public bool HasSelectionDisc { get; private set; } = false;

        /// <summary>
        /// Read live on each access from the cached animatable component, so it falls back to Both
        /// when the root has none or after teardown has nulled the cache.
        /// </summary>
        private Entities.Helper.Enums.EntityVisibilityState _componentVisibilityState => _cachedAnimatableComponent?.entityVisibilityState ?? EntityVisibilityState.Both;
        
        /// <summary>
        /// Same live read as above for the humanoid mesh part, falling back to FullBody.
        /// </summary>
        private Entities.Helper.Enums.MeshVisibilityState _componentMeshVisibilityState => _cachedAnimatableComponent?.HumanoidMeshVisibilityState ?? MeshVisibilityState.FullBody;

        /// <summary>
        /// One entry per entity in the mirrored hierarchy; parent and bone lookups in
        /// CreateEntityGameObject and CreateUnityMesh index into it, so an entity must be added
        /// here before anything refers to it.
        /// </summary>
        private readonly Dictionary<Entity, UpdateEntityComponent> _entityToUpdateEntityComponentDictionary = new Dictionary<Entity, UpdateEntityComponent>();
        private IWorldOfEntities _cachedEntityWorld;
        private AnimatableComponent _cachedAnimatableComponent;
        private CoilProComponent _cachedCoilProComponent;
        private TransformComponent _cachedTransformComponent;
        /// <summary>
        /// The three ids are the keys returned by RegisterComponentPropertyValueChange and are
        /// matched against args.Key in the world event handler; they keep their default when the
        /// matching component is missing.
        /// </summary>
        private int _changeVisibilityId;
        private int _changeMeshVisibilityId;
        private int _captureSpaceChangeVisibilityId;
        /// <summary>
        /// Mesh supplied by the caller and shared, used in place of conversion for
        /// NewtonMeshComponent; it is not put in _ownedMeshes, so teardown does not destroy it.
        /// </summary>
        private readonly Mesh _newtonUnityMesh;
        /// <summary>
        /// Shared head mesh used in place of conversion for NewtonHeadMeshComponent, also not
        /// destroyed on teardown.
        /// </summary>
        private readonly Mesh _newtonHeadUnityMesh;
        /// <summary>
        /// A lazily enumerated sequence over the root's hierarchy, walked again by each loop that
        /// iterates it.
        /// </summary>
        private IEnumerable<Entity> _allSubEntitiesInHierarchy;

        // Store all to be unloaded Objects here
        private readonly Dictionary<string, UnityEngine.Texture2D> _textures = new Dictionary<string, UnityEngine.Texture2D>();
        /// <summary>
        /// Meshes produced by EntityHelper.ConvertToUnity; only these are destroyed on teardown.
        /// </summary>
        private readonly List<UnityEngine.Mesh> _ownedMeshes = new List<UnityEngine.Mesh>();
        private readonly List<UnityEngine.Renderer> _renderers = new List<UnityEngine.Renderer>();

        /// <summary>
        /// Container for the root GameObject; its layer also becomes the default layer restored
        /// when the outline is turned off.
        /// </summary>
        private readonly UnityEngine.Transform _entitiesParent;
        /// <summary>
        /// When set, takes precedence over the animatable component's visibility state.
        /// </summary>
        private EntityVisibilityState? _visibilityStateOverride;
        private MeshVisibilityState? _meshVisibilityStateOverride;
        private readonly UnityEngine.Material _mainMaterial;
        /// <summary>
        /// Colour given to changeable materials and to the selection disc;
        /// ChangeEntityMaterialColor replaces it.
        /// </summary>
        private UnityEngine.Color _entityColor = StudioColorManager.GetColor(StudioColorTags.ActorProfile14);
        private readonly ILogger _logger;
        public const StudioColorTags DEFAULT_ENTITY_COLOR = StudioColorTags.ActorProfile14;
        private const EntityVisibilityState DEFAULT_VISIBILITY_STATE = EntityVisibilityState.Both;
        private const MeshVisibilityState DEFAULT_MESH_VISIBILITY_STATE = MeshVisibilityState.FullBody;

        private CoilProVisualization _coilProVisualization;
        private GameObject _coilInnerRadiusPrefab;
        private GameObject _coilFloorGradientPrefab;
        /// <summary>
        /// Maps the outline keys chosen in SetOutlineState to Unity layer names.
        /// </summary>
        private readonly SerializedDictionary<string, string> _outlineLayers;
        private Bounds _bounds;
        private bool _isOutlineVisible = false;
        private readonly string _defaultLayerName;

        /// <summary>
        /// Root entity types that get HasSelectionDisc set to true.
        /// </summary>
        private static readonly List<EntityTypes.Enums.EntityType> s_entityTypesWithSelectionDisc = new()
        {
            EntityTypes.Enums.EntityType.PhysicalActor,
            EntityTypes.Enums.EntityType.NewtonCoilPro
        };

        /// <summary>
        /// Stores the shared meshes, container, base material and outline layer map; nothing is
        /// built until MirrorEntityInUnity is called.
        /// </summary>
        public VisualizedEntity(Mesh newtonUnityMesh, Mesh newtonHeadUnityMesh, UnityEngine.Transform entitiesParent, UnityEngine.Material mainMaterial, SerializedDictionary<string, string> outlineLayers, ILogger logger)
        {
            _newtonUnityMesh = newtonUnityMesh;
            _newtonHeadUnityMesh = newtonHeadUnityMesh;
            _entitiesParent = entitiesParent;
            _mainMaterial = mainMaterial;
            _outlineLayers = outlineLayers;
            _logger = logger;
            
            // Captured once here so SetOutlineState can move objects back to this layer when the
            // outline is hidden.
            _defaultLayerName = LayerMask.LayerToName(entitiesParent.gameObject.layer);
        }

        #region Public Functionmaterials
        public void MirrorEntityInUnity(Entity entity, bool addDefaultCollider = false, string cullingLayerToSetItTo = "")
        {
            // Only a root may be mirrored, because the hierarchy walk and the parenting below
            // start from it.
            if (!entity.IsRoot())
                throw new InvalidOperationException("The passed entity is not a root entity");

            Entity = entity;
            
            // Decided from the root type alone; sub-entities do not affect it.
            HasSelectionDisc = s_entityTypesWithSelectionDisc.Contains(Entity.GetEntityType());

            // Cached for reuse by CreateCalculatedColliders as well as by the two loops below.
            _allSubEntitiesInHierarchy = new AllEntitiesInHierarchyEnumerable(Entity);
            _cachedEntityWorld = Entity.world;
            
            _cachedTransformComponent= Entity.GetComponent<TransformComponent>();

            // TryGetComponent writes straight into the cached field, so when the root has no
            // animatable component the field stays null, no watch is registered, and visibility
            // falls back to defaults.
            if (Entity.TryGetComponent(out _cachedAnimatableComponent))
            {
                _changeVisibilityId = _cachedEntityWorld.RegisterComponentPropertyValueChange(_cachedAnimatableComponent, nameof(AnimatableComponent.entityVisibilityState));
                _changeMeshVisibilityId = _cachedEntityWorld.RegisterComponentPropertyValueChange(_cachedAnimatableComponent, nameof(AnimatableComponent.HumanoidMeshVisibilityState));
            }
            
            // Capture-space visibility is watched only on roots that carry a CoilProComponent.
            if (Entity.TryGetComponent(out _cachedCoilProComponent))
            {
                _captureSpaceChangeVisibilityId = _cachedEntityWorld.RegisterComponentPropertyValueChange(_cachedCoilProComponent, nameof(CoilProComponent.IsCaptureSpaceVisible));
            }
            
            // One handler receives every property change in the world and filters by the
            // registered ids.
            _cachedEntityWorld.OnComponentPropertyValueChanged += World_OnComponentPropertyValueChanged;

            // First pass creates every GameObject so that the mesh pass can resolve bones and root
            // bones to transforms of other entities in the hierarchy.
            foreach (var entityInHierarchy in _allSubEntitiesInHierarchy)
            {
                CreateEntityGameObject(entityInHierarchy, addDefaultCollider, cullingLayerToSetItTo);
            }

            // Second pass adds renderers only for entities that carry a mesh component; the
            // dictionary lookup cannot miss because the first pass added every entity.
            foreach (var entityInHierarchy in _allSubEntitiesInHierarchy)
            {
                if (!entityInHierarchy.TryGetComponentWithInterface(out IMeshComponent meshComponentInstance))
                    continue;

                CreateUnityMesh(_entityToUpdateEntityComponentDictionary[entityInHierarchy], meshComponentInstance, entityInHierarchy.GetComponents<MaterialComponent>());
            }

            // Applies the resolved visibility to the freshly built objects, since no change event
            // has fired yet.
            ApplyVisibilityState();
        }

        /// <summary>
        /// Teardown: unregisters the ids while the cached world is still set, then detaches the
        /// event handler, then destroys the Unity objects this instance created.
        /// </summary>
        public void ClearEntityToUpdateEntityComponentDictionary()
        {
            if (_cachedAnimatableComponent != null)
            {
                _cachedEntityWorld.UnRegisterComponentPropertyValueChange(_changeVisibilityId);
                _cachedEntityWorld.UnRegisterComponentPropertyValueChange(_changeMeshVisibilityId);
                _cachedAnimatableComponent = null;
            }
            
            if (_cachedCoilProComponent != null)
            {
                _cachedEntityWorld.UnRegisterComponentPropertyValueChange(_captureSpaceChangeVisibilityId);
                _cachedCoilProComponent = null;
            }

            if (_cachedEntityWorld != null)
            {
                _cachedEntityWorld.OnComponentPropertyValueChanged -= World_OnComponentPropertyValueChanged;
                _cachedEntityWorld = null;
            }

            // The coil override is released and the gradient state reapplied before the reference
            // is dropped; the component itself goes with its GameObject below.
            if (_coilProVisualization != null)
            {
                _coilProVisualization.SetCoilCaptureSpaceVisibilityOverride(false);
                _coilProVisualization.ApplyCoilGradiantRangeVisibilityState();
                _coilProVisualization = null;
            }

            // Destroying each GameObject also removes the renderers, colliders and components
            // added to it.
            foreach (KeyValuePair<Entity, UpdateEntityComponent> pair in _entityToUpdateEntityComponentDictionary)
            {
                if (pair.Value != null && pair.Value.gameObject != null)
                {
                    UnityEngine.Object.Destroy(pair.Value.gameObject);
                }
            }

            _entityToUpdateEntityComponentDictionary.Clear();

            // Textures are not children of any GameObject, so they are destroyed one by one here.
            foreach (KeyValuePair<string,UnityEngine.Texture2D> textureKeyPair in _textures)
            {
                if (textureKeyPair.Value != null)
                    UnityEngine.Object.Destroy(textureKeyPair.Value);
            }

            _textures.Clear();

            // Only converted meshes are destroyed; the shared meshes from the constructor are left
            // untouched.
            foreach (UnityEngine.Mesh mesh in _ownedMeshes)
            {
                if (mesh != null)
                    UnityEngine.Object.Destroy(mesh);
            }
            
            //We don't need to clear the renderers explicitelly, since they are child gameobjects of the UpdateEntityComponents and will be destroyed with them
            UnityEngine.Resources.UnloadUnusedAssets();
        }
        #endregion Public Functions

        #region Updating Objects
        /// <summary>
        /// Unity work is queued with AsyncThread.RunOnMainThread instead of being done inline, so
        /// the handler does not touch Unity objects on the thread that raised the event.
        /// </summary>
        private void World_OnComponentPropertyValueChanged(object sender, Entities.Events.ComponentPropertyChangedEvent args)
        {
            //when the entityVisibilityState changes we need to hide the visible actors changes
            if (args.Key == _changeVisibilityId || args.Key == _changeMeshVisibilityId)
            {
                // Both the visibility and the mesh-part ids lead to a full reapply, because
                // ApplyVisibilityState reads both values.
                AsyncThread.RunOnMainThread(() => ApplyVisibilityState());
            }
            else if (args.Key == _captureSpaceChangeVisibilityId)
            {
                // A capture-space change only refreshes the coil gradient range, not the entity
                // meshes.
                AsyncThread.RunOnMainThread(() => { _coilProVisualization.ApplyCoilGradiantRangeVisibilityState(); });
            }
        }

        /// <summary>
        /// Toggles the container passed to the constructor, so it acts on everything under that
        /// transform, not only this entity's objects.
        /// </summary>
        public void SetActiveEntityParent(bool state)
        {
            _entitiesParent.gameObject.SetActive(state);
        }

        /// <summary>
        /// Moves the root GameObject; throws through GetGameObjectForEntity when nothing has been
        /// mirrored.
        /// </summary>
        public void ChangeRootEntityParent(UnityEngine.Transform parent)
        {
            GetGameObjectForEntity(Entity).transform.SetParent(parent);
        }
        #endregion

        #region Editor Functions
        public void ChangeRootEntityGameObjectName(string name)
        {
            GetGameObjectForEntity(Entity).name = name;
        }
        #endregion Editor Functions

        #region Getter Functions

        /// <summary>
        /// Throws instead of returning null when the entity is not part of this mirrored hierarchy.
        /// </summary>
        public UnityEngine.GameObject GetGameObjectForEntity(Entity entity)
        {
            if (_entityToUpdateEntityComponentDictionary.TryGetValue(entity, out var entityObject))
                return entityObject.gameObject;

            throw new InvalidOperationException($"The visualized entity doesnt have an {entity}");
        }

        /// <summary>
        /// Linear search over the dictionary; with duplicate names the first match in enumeration
        /// order wins, and no match throws.
        /// </summary>
        public GameObject GetGameObjectEntityWithName(string entityName)
        {
            foreach (var entryPair in _entityToUpdateEntityComponentDictionary)
            {
                if (entryPair.Key.name == entityName)
                    return entryPair.Value.gameObject;
            }

            throw new InvalidOperationException($"The visualized entity doesnt have a child named {entityName}");
        }
        
        /// <summary>
        /// An override wins over the component: with the override at Hidden and the component at
        /// Both, Hidden is returned; with no override and no component, Both.
        /// </summary>
        public EntityVisibilityState GetVisibilityState()
        {
            return _visibilityStateOverride ?? _componentVisibilityState;
        }
        
        /// <summary>
        /// Same precedence for the mesh part: override, then component, then FullBody.
        /// </summary>
        public MeshVisibilityState GetMeshVisibilityState()
        {
            return _meshVisibilityStateOverride ?? _componentMeshVisibilityState;
        }
        #endregion Getter Functions
        
        #region Material Functions

        /// <summary>
        /// Passes each mirrored entity together with its GameObject to the callback, in dictionary
        /// order.
        /// </summary>
        public void ApplyActionToEachEntityInHierarchy(Action<Entity,GameObject> func)
        {
            foreach (var entryPair in _entityToUpdateEntityComponentDictionary)
            {
                func(entryPair.Key,entryPair.Value.gameObject);
            }
        }

        /// <summary>
        /// Called with no arguments it hides the entity and shows the full body; the coil capture
        /// space is forced to follow whether the new visibility state counts as visible.
        /// </summary>
        public void SetVisibilityOverride(EntityVisibilityState entityVisibilityOverride = EntityVisibilityState.Hidden, MeshVisibilityState meshVisibilityOverride = MeshVisibilityState.FullBody)
        {
            _visibilityStateOverride = entityVisibilityOverride;
            _meshVisibilityStateOverride = meshVisibilityOverride;
            
            if (_coilProVisualization != null)
            {
                _coilProVisualization.SetCoilCaptureSpaceVisibilityOverride(entityVisibilityOverride.IsVisible());
            }

            ApplyVisibilityState();
        }

        /// <summary>
        /// Each flag clears one override independently; clearing the visibility override also
        /// releases the coil capture-space override.
        /// </summary>
        public void ClearVisibilityOverride(bool clearVisibilityOverride = true, bool clearMeshVisibilityOverride = true)
        {
            if (clearVisibilityOverride)
            {
                _visibilityStateOverride = null;

                if (_coilProVisualization != null)
                {
                    _coilProVisualization.ClearCoilCaptureSpaceVisibilityOverride();
                }
            }
            
            if (clearMeshVisibilityOverride)
            {
                _meshVisibilityStateOverride = null;
            }
            
            // Reapplies even when both flags are false, so the objects always match the current
            // resolved state.
            ApplyVisibilityState();
        }

        /// <summary>
        /// The stored colour changes for the whole instance, but materials are only recoloured on
        /// the given entity and its children that carry a MeshBaseComponent, are mirrored, and have
        /// a SkinnedMeshRenderer.
        /// </summary>
        public void ChangeEntityMaterialColor(Entity entity, Color color, bool doNotSetAlpha = false)
        {
            _entityColor = color;
            
            foreach (var meshBase in entity.GetComponentsInChildren<MeshBaseComponent>())
            {
                // Entities without a mirrored object or without a skinned renderer are skipped, so
                // plain MeshRenderer objects keep their colour.
                if (meshBase.entity == null || !_entityToUpdateEntityComponentDictionary.TryGetValue(meshBase.entity, out var updateEntityComponent) || !updateEntityComponent.gameObject.TryGetComponent(out SkinnedMeshRenderer skinnedMeshRenderer))
                    continue;

                MaterialComponent[] materialComponents = meshBase.entity.GetComponents<MaterialComponent>().ToArray();
                var skinnedMaterials = skinnedMeshRenderer.materials;
                // Material components and renderer materials are paired by index; with 3
                // components and 2 materials only indices 0 and 1 are set.
                int minLoopCount = Math.Min(materialComponents.Length, skinnedMaterials.Length);
                for (int i = 0; i < minLoopCount; ++i)
                {
                    Color finalColor = _entityColor;
                
                    // Materials without changeable colours keep their own diffuse colour instead
                    // of the entity colour.
                    if (!materialComponents[i].hasChangeableColors)
                        finalColor = materialComponents[i].diffuseColor.ConvertToUnity();
                
                    // Alpha is taken from the mesh component's alpha unless the caller asks to
                    // keep the chosen colour's alpha.
                    if (!doNotSetAlpha)
                        finalColor.a = meshBase.alpha.a;
                    
                    skinnedMaterials[i].SetColor("_Color", finalColor);
                }
            }
        }

        #endregion Material

        #region Helper Functions

        /// <summary>
        /// Creates one GameObject for an entity, parents it, copies its local transform once,
        /// attaches an UpdateEntityComponent, and records it in the dictionary.
        /// </summary>
        private GameObject CreateEntityGameObject(Entity entity, bool addDefaultNewtonCollider, string cullingLayerToSetItTo = "")
        {
            // A non-null entry for the same entity means it was already mirrored, so a second
            // creation is refused.
            if (_entityToUpdateEntityComponentDictionary.ContainsKey(entity) && _entityToUpdateEntityComponentDictionary[entity] != null)
                throw new InvalidOperationException("the entity you try to visualize already exists");

            GameObject currentGameObject = new GameObject();
            TransformComponent transformComponent = entity.transform;

            // Set parent in hierarchy
            if (entity.transform.parent != null)
            {
                // The parent's GameObject must already be in the dictionary, so the hierarchy walk
                // has to yield each parent before its children or this lookup throws.
                currentGameObject.transform.SetParent(_entityToUpdateEntityComponentDictionary[entity.parent].transform);
            }
            else if (entity.transform.parent == null)
            {
                // Entities without a parent hang directly under the container passed to the
                // constructor.
                currentGameObject.transform.SetParent(_entitiesParent);
            }

            currentGameObject.name = entity.name;

            // Position, rotation and scale are copied as local values because the GameObject
            // hierarchy mirrors the entity hierarchy.
            currentGameObject.transform.localPosition = transformComponent.localPosition.ConvertToUnity();
            currentGameObject.transform.localRotation = transformComponent.localRotation.ConvertToUnity();
            currentGameObject.transform.localScale = transformComponent.localScale.ConvertToUnity();

            var entityComponent = currentGameObject.AddComponent<UpdateEntityComponent>();
            entityComponent.SetEntityReference(entity);

            // The collider is only created when the caller of MirrorEntityInUnity asks for it.
            if(addDefaultNewtonCollider)
                entityComponent.CreateDefaultCollider();

            _entityToUpdateEntityComponentDictionary.Add(entity, entityComponent);
            // Only this object's layer changes; blank or whitespace names leave the default layer
            // in place.
            if (!string.IsNullOrWhiteSpace(cullingLayerToSetItTo))
            {
                SetGameObjectToCullingLayer(currentGameObject, cullingLayerToSetItTo);
            }

            // Coil visualisation is attached only to the root's object and only when the root has
            // a CoilProComponent; the prefabs come from SetCoilPrefabs, so that call must precede
            // mirroring or Initialize receives nulls.
            if (_cachedCoilProComponent != null && entity == Entity)
            {
                _coilProVisualization = currentGameObject.AddComponent<CoilProVisualization>();
                _coilProVisualization.Initialize(this, _coilFloorGradientPrefab, _coilInnerRadiusPrefab);
            }

            return currentGameObject;
        }

        /// <summary>
        /// Chooses or converts a mesh, adds a skinned or standard renderer with materials, and
        /// links the mesh component back to the UpdateEntityComponent.
        /// </summary>
        private void CreateUnityMesh(UpdateEntityComponent currentUpdateEntityComponent, IMeshComponent entityMeshComponent, List<MaterialComponent> materialComponentsOfEntity)
        {
            Mesh unityMesh;
            // Newton body and head mesh components reuse the shared meshes instead of converting
            // their data.
            if (_newtonUnityMesh != null && entityMeshComponent is NewtonMeshComponent)
            {
                unityMesh = _newtonUnityMesh;
            }
            else if (_newtonHeadUnityMesh != null && entityMeshComponent is NewtonHeadMeshComponent)
            {
                unityMesh = _newtonHeadUnityMesh;
            }
            else
            {
                // Every other mesh is converted and recorded as owned so that teardown destroys
                // it.
                unityMesh = EntityHelper.ConvertToUnity(currentUpdateEntityComponent.name, entityMeshComponent);
                _ownedMeshes.Add(unityMesh);
            }

            // The mesh component's IsSkinnedMesh flag decides between a SkinnedMeshRenderer and a
            // MeshRenderer plus MeshFilter.
            if (entityMeshComponent.IsSkinnedMesh)
            {
                //The entity renderer component already exists. Return and try not to create a new one again. This is to avoid a change in meshes loop.
                if (currentUpdateEntityComponent.GetComponent<SkinnedMeshRenderer>() != null)
                    return;

                //SKINNED MESH
                var entityMeshRenderer = currentUpdateEntityComponent.gameObject.AddComponent<SkinnedMeshRenderer>();
                
                // The humanoid is looked up on the root, not on this mesh's entity, because bones
                // and head lookup are defined there.
                Entity.TryGetComponent(out HumanoidComponent humanoidComponent);

                if (entityMeshComponent.bones != null)
                {
                    // Each bone is mapped to the transform of its entity's GameObject, which
                    // exists because all objects were created in the first pass.
                    entityMeshRenderer.bones = entityMeshComponent.bones.Select(x => _entityToUpdateEntityComponentDictionary[x.entity].transform).ToArray();
                    if (entityMeshComponent.rootBone != null)
                    {
                        // Head meshes take the humanoid's head bone as root bone; without a
                        // humanoid the root bone stays unset.
                        if (entityMeshComponent is NewtonHeadMeshComponent or NewtonHeadFacelessMeshComponent)
                        {
                            if (humanoidComponent != null)
                            {
                                //The root bone of the head mesh should be the mesh component of the head of the humanoid entity.
                                entityMeshRenderer.rootBone = _entityToUpdateEntityComponentDictionary[humanoidComponent.GetBoneEntity(HumanBodyBone.Head)].transform;
                            } 
                        }
                        else
                        {
                            entityMeshRenderer.rootBone = _entityToUpdateEntityComponentDictionary[entityMeshComponent.rootBone.entity].transform;
                        }
                    }
                }

                entityMeshRenderer.sharedMesh = unityMesh;
                // The secondary-UV component is always added but only initialised when the root
                // has a humanoid.
                CreateSecondaryUVs createSecondaryUVs = currentUpdateEntityComponent.gameObject.AddComponent<CreateSecondaryUVs>();
                if (humanoidComponent != null)
                {
                    createSecondaryUVs.Initialize(entityMeshRenderer, humanoidComponent);
                }
                CreateUnityMaterials(materialComponentsOfEntity, out var colorArray);

                entityMeshRenderer.materials = colorArray;
                // Bounds are a cube at the local origin with side equal to the mesh bounds'
                // diagonal; mesh bounds of size (1, 2, 2) give a diagonal of 3 and a 3x3x3 cube,
                // large enough to hold the mesh in any orientation.
                entityMeshRenderer.localBounds = new Bounds(Vector3.zero,Vector3.one * unityMesh.bounds.size.magnitude);
                
                _renderers.Add(entityMeshRenderer);
            }
            else
            {
                //The entity renderer component already exists. Return and try not to create a new one again. This is to avoid a change in meshes loop.
                if (currentUpdateEntityComponent.GetComponent<MeshRenderer>() != null)
                    return;

                //STANDARD MESH
                var meshRenderer = currentUpdateEntityComponent.gameObject.AddComponent<MeshRenderer>();

                CreateUnityMaterials(materialComponentsOfEntity, out var colorArray);
                meshRenderer.materials = colorArray;

                currentUpdateEntityComponent.gameObject.AddComponent<MeshFilter>().sharedMesh = unityMesh;
                
                _renderers.Add(meshRenderer);
            }
            
            // Runs for both renderer kinds, but not when an existing renderer caused an early
            // return.
            currentUpdateEntityComponent.SetMeshComponentReference(entityMeshComponent);
        }

        /// <summary>
        /// Builds one material per material component, each a copy of the main material filled by
        /// PopulateMaterial; null or empty input yields a single plain copy of the main material,
        /// and a null entry leaves a null slot at its index.
        /// </summary>
        private void CreateUnityMaterials(List<MaterialComponent> materialComponents, out UnityEngine.Material[] materials)
        {
            if (materialComponents == null || materialComponents.Count == 0)
            {
                materials = new[] { new UnityEngine.Material(_mainMaterial) };
                return;
            }

            materials = new UnityEngine.Material[materialComponents.Count];
            for (int i = 0; i < materialComponents.Count; i++)
            {
                var materialComponent = materialComponents[i];

                if (materialComponent != null)
                {
                    var unityNewMaterial = new UnityEngine.Material(_mainMaterial);
                    unityNewMaterial = PopulateMaterial(unityNewMaterial, materialComponent);
                    materials[i] = unityNewMaterial;
                }
            }
        }

        /// <summary>
        /// Pushes the resolved mesh and visibility states to every mirrored object, then refreshes
        /// the outline layer and coil visuals; with a Hidden override and the component at Both,
        /// every object gets Hidden.
        /// </summary>
        private void ApplyVisibilityState()
        {
            foreach (var updateComponentKeyPair in _entityToUpdateEntityComponentDictionary)
            {
                updateComponentKeyPair.Value.UpdateMeshMaterials(GetMeshVisibilityState());
                updateComponentKeyPair.Value.SetVisibility(GetVisibilityState());
            }

            // The outline is reapplied with the new mesh part so that its layer matches what is
            // now shown.
            SetOutlineState(_isOutlineVisible, GetMeshVisibilityState());
            
            if (_coilProVisualization != null)
            {
                _coilProVisualization.ApplyCoilVisualizationVisibility();
                _coilProVisualization.ApplyCoilGradiantRangeVisibilityState();
            }
        }

        /// <summary>
        /// The layer index is looked up by name and assigned to this single object, not to its
        /// children.
        /// </summary>
        private void SetGameObjectToCullingLayer(GameObject gameObject, string layerName)
        {
            var cullingLayer = LayerMask.NameToLayer(layerName);
            gameObject.layer = cullingLayer;
        }

        #region Materials

        /// <summary>
        /// Fills a material from a material component: every texture type with a path is bound to
        /// its URP property, and the name, diffuse and specular colours are copied.
        /// </summary>
        private UnityEngine.Material PopulateMaterial(UnityEngine.Material material, Entities.Components.Material.IMaterialComponent materialComponent)
        {
            foreach (TextureType textureType in new TextureTypeEnumerator())
            {
                string textureFilePath = materialComponent.TextureTypeToTexturePath(textureType);
                if (!string.IsNullOrEmpty(textureFilePath))
                {
                    // A cached texture is reused, so several materials naming the same file share
                    // one Texture2D.
                    if (_textures.TryGetValue(textureFilePath, out var unityTexture))
                    {
                        material.SetTexture(materialComponent.TextureTypeToUrpRenderProperty(textureType), unityTexture);
                    }
                    else
                    {
                        // The file is read synchronously; LoadImage replaces the 2x2 placeholder
                        // with the decoded image's size.
                        var temporaryBuffer = File.ReadAllBytes(textureFilePath);
                        var texture2D = new UnityEngine.Texture2D(2, 2);
                        texture2D.LoadImage(temporaryBuffer);

                        _textures.Add(textureFilePath, texture2D);
                        material.SetTexture(materialComponent.TextureTypeToUrpRenderProperty(textureType), texture2D);
                    }

                    // The render queue is set to 2001 only when at least one texture path exists
                    // for this material.
                    material.renderQueue = 2001;
                }
            }

            material.name = materialComponent.name;
            material.SetColor("_Color", materialComponent.diffuseColor.ConvertToUnity());
            material.SetColor("_SpecColor", materialComponent.specularColor.ConvertToUnity());

            return material;
        }

        #endregion Materials

        #endregion Helper Functions

        #region Experimental Colliders

        /// <summary>
        /// For each skinned mesh in a humanoid, computes a box per bound bone from the vertices
        /// weighted to it and adds it as a collider on that bone's object; returns at once when the
        /// root has no humanoid.
        /// </summary>
        public void CreateCalculatedColliders()
        {
            if (!Entity.TryGetComponent(out HumanoidComponent humanoidComponent))
                return;

            foreach (var entityInHierarchy in _allSubEntitiesInHierarchy)
            {
                if (!_entityToUpdateEntityComponentDictionary[entityInHierarchy].TryGetComponent(out SkinnedMeshRenderer renderer))
                {
                    continue;
                }

                // Entities with a skinned renderer but without a skinned mesh component are
                // skipped.
                var meshComponent = entityInHierarchy.GetComponentWithInterface<IMeshComponent>();
                if (meshComponent == null)
                    continue;

                if (!meshComponent.IsSkinnedMesh)
                {
                    continue;
                }

                BoneWeight[] weights = renderer.sharedMesh.boneWeights;
                Vector3[] vertices = renderer.sharedMesh.vertices;

                // Bind poses are indexed by bone, in the same order as renderer.bones.
                List<Matrix4x4> bindposes = new List<Matrix4x4>();

                renderer.sharedMesh.GetBindposes(bindposes);

                for (int i = 0; i < renderer.bones.Length; i++)
                {
                    TransformComponent boneTransform = meshComponent.bones[i];
                    // Only bones that the humanoid binds get a collider.
                    if (!humanoidComponent.IsEntityBinded(boneTransform.entity))
                    {
                        continue;
                    }

                    // Seeded at the float extremes so the first weighted vertex becomes both min
                    // and max.
                    Vector3 minVertexInBoneSpace = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                    Vector3 maxVertexInBoneSpace = new Vector3(float.MinValue, float.MinValue, float.MinValue);

                    // Stays false when no vertex references this bone, so no empty box is created.
                    bool hasVerticesWeightedToThisBone = false;

                    for (int j = 0; j < renderer.sharedMesh.vertexCount; j++)
                    {
                        BoneWeight boneWeight = weights[j];
                        Vector3 vertex = vertices[j];

                        // The four weight slots are tested in order and the first match wins, so a
                        // vertex is counted at most once per bone.
                        if (boneWeight.weight0 > 0 && boneWeight.boneIndex0 == i)
                        {
                            minVertexInBoneSpace = Vector3.Min(minVertexInBoneSpace, vertex);
                            maxVertexInBoneSpace = Vector3.Max(maxVertexInBoneSpace, vertex);
                            hasVerticesWeightedToThisBone = true;
                        }
                        else if (boneWeight.weight1 > 0 && boneWeight.boneIndex1 == i)
                        {
                            minVertexInBoneSpace = Vector3.Min(minVertexInBoneSpace, vertex);
                            maxVertexInBoneSpace = Vector3.Max(maxVertexInBoneSpace, vertex);
                            hasVerticesWeightedToThisBone = true;
                        }
                        else if (boneWeight.weight2 > 0 && boneWeight.boneIndex2 == i)
                        {
                            minVertexInBoneSpace = Vector3.Min(minVertexInBoneSpace, vertex);
                            maxVertexInBoneSpace = Vector3.Max(maxVertexInBoneSpace, vertex);
                            hasVerticesWeightedToThisBone = true;
                        }
                        else if (boneWeight.weight3 > 0 && boneWeight.boneIndex3 == i)
                        {
                            minVertexInBoneSpace = Vector3.Min(minVertexInBoneSpace, vertex);
                            maxVertexInBoneSpace = Vector3.Max(maxVertexInBoneSpace, vertex);
                            hasVerticesWeightedToThisBone = true;
                        }
                    }

                    if (hasVerticesWeightedToThisBone)
                    {
                        // Only the two corners are transformed by the bind pose into the bone's
                        // space; a box from min (0,0,0) to max (2,4,2) there gives centre (1,2,1)
                        // and size (2,4,2).
                        minVertexInBoneSpace = bindposes[i].MultiplyPoint(minVertexInBoneSpace);
                        maxVertexInBoneSpace = bindposes[i].MultiplyPoint(maxVertexInBoneSpace);

                        Vector3 center = (minVertexInBoneSpace + maxVertexInBoneSpace) / 2;
                        Vector3 size = maxVertexInBoneSpace - minVertexInBoneSpace;

                        // Create a new bounding box for the bone
                        Bounds boneBounds = new Bounds(center, size);
                        
                        // The collider goes on the bone entity's GameObject, not on the mesh's.
                        _entityToUpdateEntityComponentDictionary[boneTransform.entity].AddCollider(boneBounds);
                    }
                }
            }
        }

        #endregion Experimental Collider

        #region Calculate Visibility

        /// <summary>
        /// Unites the collider boxes of every mirrored object; the first box seeds the result so an
        /// empty default Bounds at the origin is not merged in, and with no objects that default is
        /// returned.
        /// </summary>
        public Bounds GetBoundingBox()
        {
            var box = new Bounds();
            var isFirstBox = true;
            
            foreach (var updateEntityComponent in _entityToUpdateEntityComponentDictionary.Values)
            {
                var colliderBox = updateEntityComponent.GetColliderBoundingBox();
                if (isFirstBox)
                {
                    box = colliderBox;
                    isFirstBox = false;
                }
                else
                {
                    box.Encapsulate(colliderBox);
                }
            }

            return box;
        }
        #endregion Visibility
        
        #region Coil

        /// <summary>
        /// Must be called before MirrorEntityInUnity, since the coil visualisation reads these
        /// prefabs when the root object is created.
        /// </summary>
        public void SetCoilPrefabs(GameObject coilFloorGradientPrefab, GameObject coilInnerRadiusPrefab)
        {
            _coilFloorGradientPrefab = coilFloorGradientPrefab;
            _coilInnerRadiusPrefab = coilInnerRadiusPrefab;
        }
        
        /// <summary>
        /// Null when the root has no CoilProComponent or after teardown.
        /// </summary>
        public CoilProVisualization GetCoilProVisualization()
        {
            return _coilProVisualization;
        }
        #endregion Coil
        
        #region Collision

        /// <summary>
        /// Collects the box collider of each mirrored object that has one, in dictionary order.
        /// </summary>
        public List<BoxCollider> GetColliders()
        {
            var colliders = new List<BoxCollider>();
            
            foreach (var updateEntityComponent in _entityToUpdateEntityComponentDictionary.Values)
            {
                if (updateEntityComponent.TryGetCollider(out var collider))
                {
                    colliders.Add(collider);
                }
            }
            
            return colliders;
        }

        #endregion Collision

        #region Outline

        public bool IsOutlineVisible()
        {
            return _isOutlineVisible;
        }

        /// <summary>
        /// Uses the currently resolved mesh part to pick the outline layer.
        /// </summary>
        public void SetOutlineState(bool state)
        {
            SetOutlineState(state, GetMeshVisibilityState());
        }

        /// <summary>
        /// The whole change is queued to the main thread, including the update of
        /// _isOutlineVisible; hidden puts objects back on the default layer.
        /// </summary>
        private void SetOutlineState(bool isVisible, MeshVisibilityState meshVisibilityState)
        {
            AsyncThread.RunOnMainThread(() =>
            {
                int targetLayer = LayerMask.NameToLayer(_defaultLayerName);

                // Make sure proper layer is set for the outline state
                if (isVisible)
                {
                    // The mesh part selects an outline key: Body, FullBody and any other value map
                    // to FULLBODY, so Hands gives HANDS and HandsAndFace gives HANDSFACE.
                    string outlineLayerName = meshVisibilityState switch
                    {
                        MeshVisibilityState.Body => "FULLBODY",
                        MeshVisibilityState.Hands => "HANDS",
                        MeshVisibilityState.Face => "FACE",
                        MeshVisibilityState.FullBody => "FULLBODY",
                        MeshVisibilityState.HandsAndFace => "HANDSFACE",
                        _ => "FULLBODY"
                    };

                    // The key is translated to a layer name through the map passed to the
                    // constructor.
                    targetLayer = LayerMask.NameToLayer(_outlineLayers[outlineLayerName]);
                }

                _isOutlineVisible = isVisible;

                foreach (var updateEntityComponent in _entityToUpdateEntityComponentDictionary.Values)
                {
                    // Sets the layer on each mirrored GameObject directly; nothing is applied
                    // recursively.
                    updateEntityComponent.gameObject.layer = targetLayer;
                }
            });
        }
        #endregion Outline
        /// <summary>
        /// Draws the disc at the root's world position, scaled by its local scale and tinted with
        /// the current entity colour; the gizmo name is the root's name with a fixed suffix.
        /// </summary>
        public void DrawSelectionDisc()
        {
            var positionUnity = _cachedTransformComponent.position.ConvertToUnity();
            positionUnity.y += .001f; // This is to prevent the circle to flick with the floor when moving an actor
            GizmoDrawer.DrawActorDiscGizmo(Entity.name + "_GizmoCircle", positionUnity, _cachedTransformComponent.localScale.ConvertToUnity(), _entityColor);
        }
    }
}
