/*
 * Drives an off-screen preview camera that orbits a tracked object through a two-level pivot and
 * renders into a RenderTexture supplied by subclasses. Awake builds a PivotCameraObjectTracker
 * over the outer pivot, inner pivot and camera transforms and disables the camera. StartRender
 * enables the camera and switches library entity visibility on for the camera's layer, and
 * StopRender reverses both. While rendering, LateUpdate advances the tracker each frame. The
 * positioning and rotation methods all delegate to that tracker, so they cannot be called before
 * Awake has run.
 */
using Studio2.Scripts.Managers;
using Studio2.Scripts.Rendering;
using UnityEngine;

namespace Studio2.Scripts.Views.LibraryView.AssetVisualisation
{
    /// <summary>
    /// This class contains all camera control refferences for the global search asset preview camera.
    ///
    /// A "pivot around camera" is a camera set up:
    /// - CameraPivotOuterContainer
    /// -- CameraPivotInnerContainer
    /// --- PreviewCamera
    ///
    /// </summary>
    public abstract class RenderTextureCameraBase : MonoBehaviour
    {
        /// <summary>
        /// True between StartRender and StopRender; LateUpdate advances tracking only while it is
        /// set.
        /// </summary>
        public bool isRenderEnabled { get; private set; }



        /// <summary>
        /// Assigned by subclasses, which either create the texture in Awake or take it from a
        /// caller; OnDestroy destroys whatever texture this holds at that time.
        /// </summary>
        protected RenderTexture renderTexture;

        [Header("Component References")]
        [SerializeField]
        protected Camera previewCamera;

        [Header("Tracking Camera Settings")]
        [SerializeField]
        private Transform cameraPivotOuterContainer;
        [SerializeField]
        private Transform cameraPivotInnerContainer;

        [SerializeField]
        private Vector3 defaultCameraPivotOuterContainerRotationOffset;
        [SerializeField]
        private Vector3 defaultCameraPivotInnerContaineRotationOffset;
        public Transform CameraPivotObject => cameraPivotOuterContainer;
        /// <summary>
        /// These read the tracker's live values, so they only work after Awake has created it.
        /// </summary>
        public Vector3 CurrentCameraPivotOuterContainerRotationOffset => pivotCameraObjectTracker.CurrentCameraPivotOuterContainerTransformation;
        public Vector3 CurrentCameraPivotInnerContaineRotationOffset => pivotCameraObjectTracker.CurrentCameraPivotInnerContainerTransformation;
        public Vector3 CurrentCameraPosition => pivotCameraObjectTracker.CurrentCameraPosition;


        [SerializeField]
        private Vector3 defaultCameraOffsetPosition;
        [SerializeField]
        private float mouseSensitivity;
        [SerializeField]
        private float cameraSensitivity;
        private string cullingLayer;
        private PivotCameraObjectTracker pivotCameraObjectTracker;
        public Vector3 DefaultCameraPivotOuterContainerRotationOffset => defaultCameraPivotOuterContainerRotationOffset;
        public Vector3 DefaultCameraPivotInnerContaineRotationOffset => defaultCameraPivotInnerContaineRotationOffset;
        public Vector3 DefaultCameraOffsetPosition => defaultCameraOffsetPosition;
        /// <summary>
        /// Virtual so subclasses can attach a render texture after calling this; the null check
        /// means repeated calls keep the first tracker and its sensitivity values.
        /// </summary>
        public virtual void Awake()
        {
 
            if (pivotCameraObjectTracker == null)
            {
                pivotCameraObjectTracker = new PivotCameraObjectTracker(cameraPivotOuterContainer.gameObject.transform, cameraPivotInnerContainer.transform, previewCamera.gameObject.transform, mouseSensitivity, cameraSensitivity);
            }

            // Kept off so the camera renders nothing until StartRender.
            previewCamera.enabled = false;

            // The layer name is resolved once here and reused by the visibility calls in
            // StartRender and StopRender.
            cullingLayer = LayerMask.LayerToName(previewCamera.gameObject.layer);
        }

        /// <summary>
        /// LateUpdate runs after every Update in the frame, so the camera follows where the tracked
        /// object ended up in this frame.
        /// </summary>
        private void LateUpdate()
        {
            if (isRenderEnabled)
            {
                pivotCameraObjectTracker.UpdateTracking();
            }
        }

        private void OnDestroy()
        {
            if (renderTexture != null)
            {
                Destroy(renderTexture);
            }
        }

        public void SetCameraTrackedObject(GameObject objectToTrack)
        {
            pivotCameraObjectTracker.SetupTrackedObject(objectToTrack);
            // Each new target resets the pivots and camera offset to the serialized defaults,
            // dropping any rotation applied while viewing the previous object.
            SetDefaultCameraOffset();
        }

        public void SetTrackingState(bool isTracking)
        {
            pivotCameraObjectTracker.SetTrackingState(isTracking);
        }

        public void SetCameraPositioning(Vector3 cameraPivotOuterContainerRotationOffset, Vector3 cameraPivotInnerContaineRotationOffset, Vector3 cameraOffsetPosition)
        {
            pivotCameraObjectTracker.SetCameraPositioning(cameraPivotOuterContainerRotationOffset,
                cameraPivotInnerContaineRotationOffset,
                cameraOffsetPosition);
        }

        public void SetDefaultCameraOffset()
        {
            pivotCameraObjectTracker.SetCameraPositioning(defaultCameraPivotOuterContainerRotationOffset,
                defaultCameraPivotInnerContaineRotationOffset,
                defaultCameraOffsetPosition);
        }

        public void RotateCameraAroundPivot(Vector2 movementDelta)
        {
            pivotCameraObjectTracker.RotateCameraAroundPivot(movementDelta);
        }

        /// <summary>
        /// Starts rendering and returns a render texture.
        /// </summary>
        /// <returns></returns>
        public RenderTexture StartRenderAndGetRenderTexture()
        {
            StartRender();
            // Returns the held texture as is; in the injected variant it stays null until
            // SetRenderTexture has been called.
            return renderTexture;
        }

        /// <summary>
        /// Starts rendering the preview camera's contents into a render texture.
        /// </summary>
        public void StartRender()
        {
            isRenderEnabled = true;
            Assets.Studio2.Scripts.Views.Entities3DView.EntityVisualizer.Instance.SetLibraryEntitiesVisibility(cullingLayer, true);
            previewCamera.enabled = true;
        }

        /// <summary>
        /// Stops camera rendering.
        /// </summary>
        public void StopRender()
        {
            isRenderEnabled = false;

            // Unity's overloaded null check also catches a camera whose object has already been
            // destroyed.
            if (previewCamera != null)
            {
                previewCamera.enabled = false;
            }
            Assets.Studio2.Scripts.Views.Entities3DView.EntityVisualizer.Instance.SetLibraryEntitiesVisibility(cullingLayer, false);
        }

        /// <summary>
        /// Returns a new texture 2D which is a copy of the rendering texture. Costly.
        /// </summary>
        /// <returns>A texture copy</returns>
        public Texture2D GetTexture2DSnapshotOfRenderTexture()
        {
            // Each call allocates a new texture with the render texture's size and no mip maps;
            // nothing here destroys it, so it belongs to the caller.
            var textureCopy = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
            Graphics.CopyTexture(renderTexture, textureCopy);
            return textureCopy;
        }
    }
}
