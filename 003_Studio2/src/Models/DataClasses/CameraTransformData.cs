/*
 * Data types for camera requests. CameraTransformHelper maps each fixed view to an Euler rotation
 * and back, and CameraTransform pairs a position with a rotation and its matching fixed view. The
 * EventArgs classes carry look-at, actor-view and follow requests, and RequestCameraFollowArgs
 * derives the bone and offset to follow from the target's humanoid mesh visibility. Dimension2D
 * holds a width and height of any one type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView;
using Entities;
using Entities.Animation;
using Entities.Components.Animation;
using EntityTypes.Animation;
using UnityEngine;

namespace Studio2.Scripts.Models.DataClasses
{
    public static class CameraTransformHelper
    {
        /// <summary>
        /// Euler angles in degrees for each fixed view; Back shares Vector3.zero with the default
        /// returned for views missing from this table.
        /// </summary>
        private static readonly Dictionary<FixedCameraViews, Vector3> s_fixedCameraViewRotations = new Dictionary<FixedCameraViews, Vector3>()
        {
            { FixedCameraViews.Back, Vector3.zero },
            { FixedCameraViews.Bottom, new Vector3(-90, -180f, 0) },
            { FixedCameraViews.Front, new Vector3(0, 180, 0) },
            { FixedCameraViews.Left, new Vector3(0, -90, 0) },
            { FixedCameraViews.Right, new Vector3(0, 90, 0) },
            { FixedCameraViews.Top, new Vector3(90, 180, 0) },
            { FixedCameraViews.Perspective, new Vector3(10, 125, 0) },
        };

        public static Vector3 GetVector3(this FixedCameraViews view)
        {
            return s_fixedCameraViewRotations.GetValueOrDefault(view);
        }

        /// <summary>
        /// Returns the first view whose rotation equals this one under Unity's approximate Vector3
        /// ==. For example, (0,180,0) gives Front, while an unmapped rotation such as (0,45,0)
        /// gives the enum's default value.
        /// </summary>
        public static FixedCameraViews GetFixedCameraView(this Vector3 rotation)
        {
            return s_fixedCameraViewRotations.FirstOrDefault(x => x.Value == rotation).Key;
        }
    }
    
    [Serializable]
    public class CameraTransform
    {
        public Vector3 Position { get; }
        public Vector3 Rotation { get; }
        public FixedCameraViews FixedView { get; }

        /// <summary>
        /// FixedView is derived from the rotation, so an arbitrary rotation yields the enum's
        /// default value.
        /// </summary>
        public CameraTransform(Vector3 position, Vector3 rotation)
        {
            Position = position;
            Rotation = rotation;
            FixedView = rotation.GetFixedCameraView();
        }

        /// <summary>
        /// The rotation comes from the view table, so a view missing from it gets Vector3.zero.
        /// </summary>
        public CameraTransform(Vector3 position, FixedCameraViews view)
        {
            Position = position;
            Rotation = view.GetVector3();   
            FixedView = view;
        }
    }

    public class CameraViewActorArgs : EventArgs
    {
        public Entity ActorEntity { get; }
        public FixedCameraViews FixedCameraView { get; }
        public bool SavePreviousCameraView { get; }
        
        public CameraViewActorArgs(Entity actorEntity, FixedCameraViews fixedCameraView = FixedCameraViews.Front, bool savePreviousCameraView = false)
        {
            ActorEntity = actorEntity;
            FixedCameraView = fixedCameraView;
            SavePreviousCameraView = savePreviousCameraView;
        }
    }
    
    public class RequestCameraFollowArgs : EventArgs
    {
        public ISceneOutlinerItem SceneItemToFollow { get; private set; } 
        public Entity EntityToFollow { get; private set; }
        public CameraFollowType CameraFollowType { get; private set; }
        /// <summary>
        /// FACE follows the head; BODY and any other value follow the chest.
        /// </summary>
        public HumanBodyBone BoneToFollow => CameraFollowType switch
        {
            CameraFollowType.BODY => HumanBodyBone.Chest,
            CameraFollowType.FACE => HumanBodyBone.Head,
            _ => HumanBodyBone.Chest
        };

        /// <summary>
        /// Looked up afresh on each read through the visualizer singleton, using the current entity
        /// and bone.
        /// </summary>
        public GameObject GameObjectToFollow =>
            EntityVisualizer.Instance.GetSpecificObjectInHierarchyForBone(EntityToFollow, BoneToFollow);

        /// <summary>
        /// FACE gives an offset of 1; every other type gives 5.
        /// </summary>
        public float CameraOffset => CameraFollowType switch
        {
            CameraFollowType.BODY => 5,
            CameraFollowType.FACE => 1,
            _ => 5
        };

        public RequestCameraFollowArgs(ISceneOutlinerItem sceneItemToFollow, Entity entityToFollow)
        {
            SceneItemToFollow = sceneItemToFollow;
            // A null entity stays null; otherwise the entity to follow is resolved through
            // EntityVisualizerHelper.
            EntityToFollow = entityToFollow == null ? null : EntityVisualizerHelper.GetEntityToFollow(entityToFollow);
            
            // Only FaceOnly picks FACE; body-only, face-and-body, any other state and a null
            // entity (the ?. yields null) pick BODY. A face-only actor therefore follows the head
            // at offset 1.
            CameraFollowType = EntityToFollow?.GetComponent<AnimatableComponent>().HumanoidMeshVisibilityState switch
            {
                Entities.Helper.Enums.MeshVisibilityState.BodyOnly => CameraFollowType.BODY,
                Entities.Helper.Enums.MeshVisibilityState.FaceOnly => CameraFollowType.FACE,
                Entities.Helper.Enums.MeshVisibilityState.FaceAndBody => CameraFollowType.BODY,
                _ => CameraFollowType.BODY,
            };
        }
    }

    [Serializable]
    public class CameraLookAtArgs : EventArgs
    {
        public CameraTransform View { get; }
        public FixedCameraViews FixedCameraView { get; }
        public bool SavePreviousCameraView { get; }
        
        public CameraLookAtArgs(CameraTransform view, bool savePreviousCameraView = false)
        {
            View = view;
            // The fixed view is copied from the transform, which either derived it from the
            // rotation or was given it.
            FixedCameraView = view.FixedView;
            SavePreviousCameraView = savePreviousCameraView;
        }
        
        public CameraLookAtArgs(Vector3 position, FixedCameraViews fixedView, bool savePreviousCameraView = false)
        {
            View = new CameraTransform(position, fixedView);
            FixedCameraView = fixedView;
            SavePreviousCameraView = savePreviousCameraView;
        }
        
        /// <summary>
        /// Uses the default position, Vector3.zero, together with the view's rotation.
        /// </summary>
        public CameraLookAtArgs(FixedCameraViews fixedView, bool savePreviousCameraView = false) : this(default, fixedView, savePreviousCameraView)
        {
        }
    }
    
    public class Dimension2D<Type>
    {
        public Type width;
        public Type height;

        public Dimension2D(Type width, Type height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
