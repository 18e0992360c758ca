/*
 * Mirrors an entity and its mesh data onto a Unity game object by listening to change events and
 * applying each change on the main thread. SetEntityReference and SetMeshComponentReference attach
 * the listeners and cache the renderer, and they detach earlier ones first; OnDestroy detaches all
 * of them again, including the blendshape channel listeners. Visibility states become a renderer
 * alpha plus a collider on/off switch, and the collider itself is built later from the entity's
 * collider components. While line rendering is on, the root object draws joint gizmos and bone
 * lines for its hierarchy whenever the selected entity belongs to it.
 */
using System;
using System.Linq;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Entities;
using Entities.Components;
using Entities.Components.Physics;
using Entities.Enumerators;
using Entities.Helper.Enums;
using Studio2.Scripts.Utilities;
using Assets.Studio2.Scripts.Views.SceneView;
using EntityTypes.BlendShapes;
using EntityTypes.Color;
using System.Collections.Generic;
using UnityEngine;
using EntityTypes.Bones;
using BoneWeight = EntityTypes.Bones.BoneWeight;
using Color = UnityEngine.Color;

namespace Studio2.Scripts.Views.Entities3DView
{
    /// <summary>
    /// Updates the transform of a game object based on the transform component of an entity.
    /// </summary>
    public class UpdateEntityComponent : InjectableMonoBehaviour
    {
        /// <summary>
        /// Maps a blendshape channel name to the key used when scheduling its weight update on the
        /// main thread. It is filled once per channel, so each deform event reuses the same string.
        /// </summary>
        private readonly Dictionary<string, string> _uniqueOnDeformValueChangedActionString = new Dictionary<string, string>();
        /// <summary>
        /// Maps a blendshape channel name to its index in the skinned mesh. The value is -1 when
        /// the mesh has no blend shape with that name, and such channels are skipped.
        /// </summary>
        private readonly Dictionary<string, int> _cachedBlendshapeChannelIndex = new Dictionary<string, int>();

        /// <summary>
        /// The fields below are set through SetEntityReference, SetMeshComponentReference,
        /// AddCollider and the selection event, and they stay null until those run.
        /// </summary>
        private TransformComponent _transformComponent;
        private IMeshComponent _meshComponent;
        private ViewObjectBaseComponent _viewObjectBaseComponent;
        private Entity _entity;
        /// <summary>
        /// The entity currently selected in the scene, updated by the selection event and checked
        /// each frame in Update.
        /// </summary>
        private Entity _selectedEntity;
        /// <summary>
        /// The game object's instance id as text. It is appended to every scheduled action key so
        /// that updates for different objects get distinct keys.
        /// </summary>
        private string _gameObjectId;
        private SkinnedMeshRenderer _cachedSkinnedMeshRenderer;
        private MeshRenderer _cachedMeshRenderer;
        private Rigidbody _rigidBody;
        private BoxCollider _boxCollider;
        /// <summary>
        /// The last state passed to SetVisibility; c_updateVisibility reads it so that a hidden
        /// entity is not re-enabled.
        /// </summary>
        private EntityVisibilityState _entityVisibilityState;
        /// <summary>
        /// Every entity under this entity's root, built on the first frame it is needed and reused
        /// after that.
        /// </summary>
        private HashSet<Entity> _allEntitiesInHierarchy = new HashSet<Entity>();

        /// <summary>
        /// A global flag from the studio configuration that switches hierarchy line drawing on or
        /// off.
        /// </summary>
        private EventVariable<bool> isRendering3DLines => StudioUIManager.config.isRendering3DLines;

        protected override void Awake()
        {
            _gameObjectId = gameObject.GetInstanceID().ToString();
            // The handler must be removed again in OnDestroy, because the presenter instance
            // outlives this component.
            ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
        }

        private void Update()
        {
            // Only the root entity's object draws, so each hierarchy is drawn once and not once
            // per member.
            if (!isRendering3DLines.Value || _entity.parent != null)
            {
                return;
            }

            // The set is filled only while it is empty, so the hierarchy walk runs once and later
            // frames only do a set lookup.
            if (_allEntitiesInHierarchy.Count == 0)
            {
                _allEntitiesInHierarchy = new HashSet<Entity>(new AllEntitiesInHierarchyEnumerable(_entity.root));
            }

            // Lines are drawn only for the hierarchy that contains the current selection, so other
            // hierarchies stay undrawn.
            if (_allEntitiesInHierarchy.Contains(_selectedEntity))
            {
                DrawLinesRecursivelyDownHierarchy(transform);
            }
        }

        private void OnDestroy()
        {
            // Only event listeners are removed here; Unity itself destroys the object.
            DeleteGameObject();
            ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
        }

        private void ScenePresenter_onSelectedSceneItemChanged(object sender, SelectedSceneItemChangedEventArgs e)
        {
            _selectedEntity = e.NewSelectedEntity;
        }

        /// <summary>
        /// Points this view at an entity, so that parent and transform changes on that entity move
        /// the game object.
        /// </summary>
        public void SetEntityReference(Entity entity)
        {
            // Unsubscribe from the previous entity if it exists
            UnsubscribeEntityRelatedEvents();

            // Subscribe to the new entity
            _entity = entity;
            // The listeners for the earlier entity were removed just above, so each event has one
            // handler from this component.
            entity.onParentChanged += c_updateParent;

            // Attach event listeners to the ViewObject's localPosition and localRotation fields
            _transformComponent = entity.transform;

            _transformComponent.onLocalPositionChanged += c_updateLocalPosition;
            _transformComponent.onLocalRotationChanged += c_updateLocalRotation;
            _transformComponent.onLocalScaleChanged += c_updateLocalScale;
        }

        /// <summary>
        /// Connects the renderer to a mesh component: it caches the renderer, applies current
        /// visibility and alpha, and listens for mesh, skinning and blendshape changes. Passing
        /// null removes the old mesh listeners and adds no new ones.
        /// </summary>
        public void SetMeshComponentReference(IMeshComponent meshComponent)
        {
            // Unsubscribe from the previous mesh component if it exists
            UnsubscribeMeshComponentRelatedEvents();

            if (meshComponent is ViewObjectBaseComponent objectBaseComponent)
            {
                _viewObjectBaseComponent = objectBaseComponent;
            }

            // Return early if the meshComponent is null
            if (meshComponent == null) return;

            // Attach event listeners to the IMeshComponent's fields
            _meshComponent = meshComponent;

            // A skinned renderer is preferred over a plain mesh renderer wherever both are
            // checked.
            _cachedSkinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
            _cachedMeshRenderer = GetComponent<MeshRenderer>();

            // Apply the current visibility to the renderer
            if (_viewObjectBaseComponent != null)
            {
                if (_cachedSkinnedMeshRenderer != null)
                {
                    _cachedSkinnedMeshRenderer.enabled = _viewObjectBaseComponent.Visible;
                }
                else if (_cachedMeshRenderer != null)
                {
                    _cachedMeshRenderer.enabled = _viewObjectBaseComponent.Visible;
                }

                _viewObjectBaseComponent.onVisibilityChanged += c_updateVisibility;
            }

            // The stored alpha is applied right away, so a newly bound mesh shows its current
            // transparency before any further event arrives.
            SetAlphaToVisualizedEntity(meshComponent.alpha);

            // Attach event listeners to the IMeshComponent's fields related to mesh
            _meshComponent.onUvChanged += c_updateUv;
            _meshComponent.onNormalsChanged += c_updateNormals;
            _meshComponent.onTrianglesChanged += c_updateTriangles;
            _meshComponent.onVerticesChanged += c_updateVertices;
            _meshComponent.onBindPosesChanged += c_updateBindPoses;

            // Attach event listeners to the IMeshComponent's fields related to skinned mesh
            _meshComponent.onBoneWeightsChanged += c_updateBoneWeights;
            _meshComponent.onBonesChanged += c_updateBones;
            _meshComponent.onRootBoneChanged += c_updateRootBone;

            // Attach event listeners to the IMeshComponent's fields related to blendshapes

            if (_meshComponent?.blendshapes == null) return;
            // Each channel gets its key and mesh index under its name, so two channels with the
            // same name share one entry and the later one wins.
            foreach (Blendshape blendshape in meshComponent.blendshapes)
            {
                foreach (BlendshapeChannel blendshapeChannel in blendshape.blendshapeChannels)
                {
                    blendshapeChannel.onDeformValueChanged += c_updateBlendshapeChannelDeformValue;
                    _uniqueOnDeformValueChangedActionString[blendshapeChannel.name] = "changeBlendshapeDeformValue:" + _gameObjectId + ":" + blendshapeChannel.name;
                    // Unity returns -1 here when the shared mesh has no blend shape with this
                    // name.
                    _cachedBlendshapeChannelIndex[blendshapeChannel.name] = _cachedSkinnedMeshRenderer.sharedMesh.GetBlendShapeIndex(blendshapeChannel.name);
                }
            }
        }

        public void SetColliderActive(bool active)
        {
            if (_boxCollider != null)
            {
                _boxCollider.enabled = active;
            }
        }

        /// <summary>
        /// Returns true and the collider only after AddCollider has created one here; otherwise it
        /// returns false with null.
        /// </summary>
        public bool TryGetCollider(out BoxCollider collider)
        {
            collider = null;

            if (_boxCollider != null)
            {
                collider = _boxCollider;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps a visibility state to an alpha and a collider state. Default gives alpha 1 with the
        /// collider on, Semi gives 0.5 with the collider on, and Hide or ShowEntityWithMeshHidden
        /// give 0 with the collider off.
        /// </summary>
        public void SetVisibility(EntityVisibilityState visibilityState)
        {
            _entityVisibilityState = visibilityState;

            switch (_entityVisibilityState)
            {
                case EntityVisibilityState.Default:
                    SetAlphaAndColliderState(new Alpha(1), true);
                    break;
                case EntityVisibilityState.ShowEntityWithMeshHidden:
                case EntityVisibilityState.Hide:
                    SetAlphaAndColliderState(new Alpha(0), false);
                    break;
                case EntityVisibilityState.Semi:
                    SetAlphaAndColliderState(new Alpha(0.5f), true);
                    break;
                default:
                    // Any other value is stored, but the renderer and collider are left unchanged.
                    return;
            }
        }

        /// <summary>
        /// Returns the collider's world-space bounds, or a zero-size box at the origin when no
        /// collider was added.
        /// </summary>
        public Bounds GetColliderBoundingBox()
        {
            if (_boxCollider != null)
            {
                return _boxCollider.bounds;
            }

            return new Bounds();
        }

        /// <summary>
        /// Each part is skipped when its target is missing, so this can run before a mesh is bound
        /// or a collider is created.
        /// </summary>
        public void SetAlphaAndColliderState(Alpha alpha, bool colliderActiveState)
        {
            if (_meshComponent != null)
            {
                SetAlphaToVisualizedEntity(alpha);
            }

            // A destroyed collider also tests false here, through Unity's object truth test.
            if (_boxCollider)
            {
                SetColliderActive(colliderActiveState);
            }
        }

        private void DeleteGameObject()
        {
            UnsubscribeEntityRelatedEvents();
            UnsubscribeMeshComponentRelatedEvents();

            // Blendshape listeners are removed only here and not in
            // UnsubscribeMeshComponentRelatedEvents.
            if (_meshComponent?.blendshapes == null) return;

            foreach (Blendshape blendshape in _meshComponent.blendshapes)
            {
                foreach (BlendshapeChannel blendshapeChannel in blendshape.blendshapeChannels)
                {
                    blendshapeChannel.onDeformValueChanged -= c_updateBlendshapeChannelDeformValue;
                }
            }
        }

        /// <summary>
        /// Removes parent, transform and visibility listeners; each one is guarded, so it is
        /// harmless before any reference was set.
        /// </summary>
        private void UnsubscribeEntityRelatedEvents()
        {
            if (_entity != null)
            {
                _entity.onParentChanged -= c_updateParent;
            }

            if (_transformComponent != null)
            {
                _transformComponent.onLocalPositionChanged -= c_updateLocalPosition;
                _transformComponent.onLocalRotationChanged -= c_updateLocalRotation;
                _transformComponent.onLocalScaleChanged -= c_updateLocalScale;
            }

            if (_viewObjectBaseComponent != null)
            {
                _viewObjectBaseComponent.onVisibilityChanged -= c_updateVisibility;
            }
        }

        private void UnsubscribeMeshComponentRelatedEvents()
        {
            if (_meshComponent != null)
            {
                _meshComponent.onUvChanged -= c_updateUv;
                _meshComponent.onNormalsChanged -= c_updateNormals;
                _meshComponent.onTrianglesChanged -= c_updateTriangles;
                _meshComponent.onVerticesChanged -= c_updateVertices;
                _meshComponent.onBindPosesChanged -= c_updateBindPoses;

                _meshComponent.onBoneWeightsChanged -= c_updateBoneWeights;
                _meshComponent.onBonesChanged -= c_updateBones;
                _meshComponent.onRootBoneChanged -= c_updateRootBone;
            }
        }

        /// <summary>
        /// Depth-first walk over the Unity transform children. It draws a cube at each joint and a
        /// yellow line from each parent to each child.
        /// </summary>
        private void DrawLinesRecursivelyDownHierarchy(Transform currentTransform)
        {
            DrawPositionalGizmo(currentTransform);

            for (int i = 0; i < currentTransform.childCount; i++)
            {
                var child = currentTransform.GetChild(i);

                // The line key joins the parent's and child's instance ids, so every parent–child
                // pair gets its own key from frame to frame.
                GizmoDrawer.DrawLine($"{currentTransform.GetInstanceID().ToString()}_{child.GetInstanceID().ToString()}", currentTransform.position, child.transform.position, 0.02f, Color.yellow);

                DrawLinesRecursivelyDownHierarchy(child);
            }
        }

        private void DrawPositionalGizmo(Transform targetTransform)
        {
            // The joint key uses the instance id with a "_joint" suffix, so it never matches a
            // line key, which holds two ids.
            GizmoDrawer.DrawGizmo($"{targetTransform.GetInstanceID()}_joint", targetTransform.position, targetTransform.rotation, Vector3.one * 0.01f, Color.yellow, GizmoDrawer.Shape.CUBE);
        }

        /// <summary>
        /// Alpha 0 only disables the renderer and leaves its materials unchanged. Any other alpha
        /// turns the renderer back on only when the view object is Visible, and then writes the
        /// alpha into every material. Only one renderer is handled, and the skinned one comes
        /// first.
        /// </summary>
        private void SetAlphaToVisualizedEntity(Alpha alpha)
        {
            if (alpha.a == 0)
            {
                if (_cachedSkinnedMeshRenderer != null)
                {
                    _cachedSkinnedMeshRenderer.enabled = false;
                    return;
                }

                if (_cachedMeshRenderer != null)
                {
                    _cachedMeshRenderer.enabled = false;
                    return;
                }
            }
            else
            {
                if (_cachedSkinnedMeshRenderer != null)
                {
                    _cachedSkinnedMeshRenderer.enabled = _viewObjectBaseComponent.Visible;

                    UpdateRendererMaterials(_cachedSkinnedMeshRenderer, alpha);
                    return;
                }

                if (_cachedMeshRenderer != null)
                {
                    _cachedMeshRenderer.enabled = _viewObjectBaseComponent.Visible;

                    UpdateRendererMaterials(_cachedMeshRenderer, alpha);
                }
            }
        }

        /// <summary>
        /// Replaces only the alpha channel of each material color; for example, a color of (1, 0.2,
        /// 0.2, 1) with alpha 0.5 becomes (1, 0.2, 0.2, 0.5).
        /// </summary>
        private void UpdateRendererMaterials(Renderer renderer, Alpha alphaToUse)
        {
            // Unity's materials getter returns this renderer's own material instances, so the
            // edits stay on this renderer. The array is assigned back at the end so the renderer
            // uses the edited set.
            var materials = renderer.materials;
            for (var i = 0; i < materials.Length; i++)
            {
                var newColor = materials[i].color;
                newColor.a = alphaToUse.a;

                var newMaterial = materials[i];
                newMaterial.color = newColor;
                newMaterial.name = "new edited material";

                materials[i] = newMaterial;
            }

            renderer.materials = materials;
        }

        /// <summary>
        /// Sets two shader flags on every material of the skinned renderer. HandsOnly and
        /// OnlyHandsShowFace turn on the hands flag, FaceOnly and OnlyFaceShowHands turn on the
        /// face flag, and any other state sets both to 0.
        /// </summary>
        public void UpdateMeshMaterials(MeshVisibilityState state)
        {
            if (_cachedSkinnedMeshRenderer != null)
            {
                Material[] materials = _cachedSkinnedMeshRenderer.materials;

                bool showHandsOnly = (state == MeshVisibilityState.HandsOnly || state == MeshVisibilityState.OnlyHandsShowFace);
                bool showFaceOnly = (state == MeshVisibilityState.FaceOnly || state == MeshVisibilityState.OnlyFaceShowHands);
                
                for (int i = 0; i < materials.Length; i++)
                {
                    materials[i].SetFloat("_EnableHandsOnlyMode", showHandsOnly ? 1 : 0);
                    materials[i].SetFloat("_EnableFaceOnlyMode", showFaceOnly ? 1 : 0);
                }
                _cachedSkinnedMeshRenderer.materials = materials;

            }
        }

        #region Update Transform

        /// <summary>
        /// Transform events are applied through the main-thread scheduler, under a key made from
        /// the change kind and this object's id. The destroyed check is Unity's overloaded null
        /// test, so a handler that runs after the object is gone does nothing.
        /// </summary>
        private void c_updateLocalPosition(object sender, System.Numerics.Vector3 e) =>
            AsyncThread.RunUniqueActionOnMainThread("changeLocalPosition" + _gameObjectId, () =>
            {
                if (this == null)
                {
                    return;
                }

                transform.localPosition = e.ConvertToUnity();
                // The physics sync request lets the trigger collider follow the new pose in the
                // next update.
                StudioRuntimeUnity.RequestPhysicsSyncTransformsInNextUpdate();
            });

        private void c_updateLocalRotation(object sender, System.Numerics.Quaternion e) =>
            AsyncThread.RunUniqueActionOnMainThread("changeLocalRotation" + _gameObjectId, () =>
            {
                if (this == null)
                {
                    return;
                }

                transform.localRotation = e.ConvertToUnity();
                StudioRuntimeUnity.RequestPhysicsSyncTransformsInNextUpdate();
            });

        private void c_updateLocalScale(object sender, System.Numerics.Vector3 e) =>
            AsyncThread.RunUniqueActionOnMainThread("changeLocalScale" + _gameObjectId, () =>
            {
                if (this == null)
                {
                    return;
                }

                transform.localScale = e.ConvertToUnity();
                StudioRuntimeUnity.RequestPhysicsSyncTransformsInNextUpdate();
            });

        /// <summary>
        /// A non-root parent puts the game object under the game object of that parent's root
        /// entity, not under the parent's own object. A root parent or null puts it at the scene's
        /// top level. For example, with parent P under root R, the object becomes a child of R's
        /// object.
        /// </summary>
        private void c_updateParent(object sender, Entity e) =>
            AsyncThread.RunUniqueActionOnMainThread("changeParent" + _gameObjectId, () =>
            {
                if (this == null)
                {
                    return;
                }

                transform.SetParent(e != null && e.IsRoot() == false ? EntityVisualizer.Instance.GetEntityGameObject(e.root).transform : null);
            });

        #endregion

        #region Update MeshComponent

        /// <summary>
        /// The mesh handlers convert System.Numerics data to Unity types and write them into the
        /// skinned renderer's sharedMesh. Unity shares that mesh with every renderer that uses it.
        /// </summary>
        private void c_updateUv(object sender, System.Numerics.Vector2[] e) =>
            AsyncThread.RunUniqueActionOnMainThread("changeUv" + _gameObjectId, () =>
            {
                if (this == null)
                {
                    return;
                }

                _cachedSkinnedMeshRenderer.sharedMesh.uv = e.Select(EntityHelper.ConvertToUnity).ToArray();
            });

        private void c_updateNormals(object sender, System.Numerics.Vector3[] e) =>
            AsyncThread.RunUniqueActionOnMainThread("changeNormals" + _gameObjectId, () =>
            {
                if (this == null)
                {
                    return;
                }

                _cachedSkinnedMeshRenderer.sharedMesh.normals = e.Select(EntityHelper.ConvertToUnity).ToArray();
            });

        private void c_updateTriangles(object sender, int[] e) =>
            AsyncThread.RunUniqueActionOnMainThread("changeTriangles" + _gameObjectId, () =>
            {
                if (this == null)
                {
                    return;
                }

                _cachedSkinnedMeshRenderer.sharedMesh.triangles = e;
            });

        private void c_updateVertices(object sender, System.Numerics.Vector3[] e) =>
            AsyncThread.RunUniqueActionOnMainThread("changeVertices" + _gameObjectId, () =>
            {
                if (this == null)
                {
                    return;
                }

                _cachedSkinnedMeshRenderer.sharedMesh.vertices = e.Select(x => x.ConvertToUnity()).ToArray();
            });

        private void c_updateBindPoses(object sender, System.Numerics.Matrix4x4[] e) =>
            AsyncThread.RunUniqueActionOnMainThread("changeBindPoses" + _gameObjectId, () =>
            {
                if (this == null)
                {
                    return;
                }

                _cachedSkinnedMeshRenderer.sharedMesh.bindposes = e.Select(EntityHelper.ConvertToUnity).ToArray();
            });

        private void c_updateBoneWeights(object sender, BoneWeight[] e) =>
            AsyncThread.RunUniqueActionOnMainThread("changeBoneWeights" + _gameObjectId, () =>
            {
                if (this == null)
                {
                    return;
                }

                _cachedSkinnedMeshRenderer.sharedMesh.boneWeights = e.Select(EntityHelper.ConvertToUnity).ToArray();
            });

        /// <summary>
        /// The order of the bones is kept, because bone weights refer to bones by their position in
        /// this array.
        /// </summary>
        private void c_updateBones(object sender, TransformComponent[] e) =>
            AsyncThread.RunUniqueActionOnMainThread("changeBones" + _gameObjectId, () =>
            {
                if (this == null)
                {
                    return;
                }

                _cachedSkinnedMeshRenderer.bones = e.Select(x => EntityVisualizer.Instance.GetEntityGameObject(x.entity).transform).ToArray();
            });

        private void c_updateRootBone(object sender, TransformComponent e) =>
            AsyncThread.RunUniqueActionOnMainThread("changeRootBone" + _gameObjectId, () =>
            {
                if (this == null)
                {
                    return;
                }

                _cachedSkinnedMeshRenderer.rootBone = EntityVisualizer.Instance.GetEntityGameObject(e.entity).transform;
            });
        /// <summary>
        /// Looks up the channel's mesh index by its name and schedules the weight change under that
        /// channel's own key, so each channel is scheduled apart from the others. Senders that are
        /// not blendshape channels, and channels with index -1, are ignored.
        /// </summary>
        private void c_updateBlendshapeChannelDeformValue(object sender, float value)
        {
            if (sender is BlendshapeChannel blendshapeChannel)
            {
                int idx = _cachedBlendshapeChannelIndex[blendshapeChannel.name];

                if (idx >= 0)
                {
                    AsyncThread.RunUniqueActionOnMainThread(_uniqueOnDeformValueChangedActionString[blendshapeChannel.name], () =>
                    {
                        // Besides checking that the object still exists, this also checks the
                        // renderer, because the action runs later than the event.
                        if (this != null && _cachedSkinnedMeshRenderer != null)
                        {
                            _cachedSkinnedMeshRenderer.SetBlendShapeWeight(idx, value);
                        }
                    });
                }
            }
        }

        #endregion

        #region Update ViewObject

        /// <summary>
        /// Only the skinned renderer follows this event. A plain mesh renderer keeps the value set
        /// when the mesh was bound.
        /// </summary>
        private void c_updateVisibility(object sender, bool visible) =>
            AsyncThread.RunUniqueActionOnMainThread("changeVisibility" + _gameObjectId, () =>
            {
                if (this == null)
                {
                    return;
                }

                // While the state is Hide, a visibility change cannot turn the renderer back on.
                if (_cachedSkinnedMeshRenderer != null && _entityVisibilityState != EntityVisibilityState.Hide)
                {
                    _cachedSkinnedMeshRenderer.enabled = visible;
                }
            });

        #endregion

        /// <summary>
        /// Stops this object and all of its descendants from following transform changes. Parent,
        /// mesh and visibility listeners stay attached, and child objects without this component
        /// end that branch.
        /// </summary>
        public void DisconnectTransformEventsWithPropagate()
        {
            if (_transformComponent != null)
            {
                _transformComponent.onLocalPositionChanged -= c_updateLocalPosition;
                _transformComponent.onLocalRotationChanged -= c_updateLocalRotation;
                _transformComponent.onLocalScaleChanged -= c_updateLocalScale;
            }


            for (int i = 0; i < _entity.childCount; i++)
            {
                if (EntityVisualizer.Instance.GetEntityGameObject(_entity.GetChild(i)).TryGetComponent(out UpdateEntityComponent child))
                {
                    child.DisconnectTransformEventsWithPropagate();
                }
            }
        }

        /// <summary>
        /// Adds a trigger box with the given local center and size, plus a kinematic rigidbody
        /// without gravity. Physics can then report overlaps while the studio, not the physics
        /// engine, moves the object. Each part is added only if the object does not already have
        /// one.
        /// </summary>
        public void AddCollider(Bounds bounds)
        {
            if (!gameObject.TryGetComponent<BoxCollider>(out _))
            {
                _boxCollider = gameObject.AddComponent<BoxCollider>();
                _boxCollider.isTrigger = true;
                _boxCollider.size = bounds.size;
                _boxCollider.center = bounds.center;
            }

            if (!gameObject.TryGetComponent<Rigidbody>(out _))
            {
                _rigidBody = gameObject.AddComponent<Rigidbody>();
                _rigidBody.useGravity = false;
                _rigidBody.isKinematic = true;
            }
        }

        /// <summary>
        /// A mesh collider component wins over a box collider component. When the entity has
        /// neither, no collider is added.
        /// </summary>
        public void CreateDefaultCollider()
        {
            if (_entity.TryGetComponent(out MeshColliderComponent meshColliderComponent))
            {
                // Compute size and center of the collider from the mesh collider component
                Vector3 minVertex = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                // The box grows from these extremes to fit the vertices; for example, (-1,0,2) and
                // (3,4,-2) give min (-1,0,-2), max (3,4,2), center (1,2,0) and size (4,4,4).
                Vector3 maxVertex = new Vector3(float.MinValue, float.MinValue, float.MinValue);

                foreach (var vertex in meshColliderComponent.vertices)
                {
                    var v = vertex.ConvertToUnity();

                    minVertex = Vector3.Min(minVertex, v);
                    maxVertex = Vector3.Max(maxVertex, v);
                }

                var center = (minVertex + maxVertex) / 2;
                var size = maxVertex - minVertex;

                var bounds = new Bounds(center, size);

                AddCollider(bounds);
            }
            else if (_entity.TryGetComponent(out BoxColliderComponent boxColliderComponent))
            {
                // Compute size and center of the collider from the box collider component
                var center = boxColliderComponent.Center.ConvertToUnity();
                // The box collider's values are used as they are, after converting them to Unity
                // vectors.
                var size = boxColliderComponent.Size.ConvertToUnity();

                var bounds = new Bounds(center, size);

                AddCollider(bounds);
            }
        }
    }
}
