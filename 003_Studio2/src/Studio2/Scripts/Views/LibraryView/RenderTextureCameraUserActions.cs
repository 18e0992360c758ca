/*
 * Handles pointer input on a render-texture preview: horizontal drags turn the preview camera's
 * pivot, and two presses within 0.3 seconds toggle fullscreen through ToggleFullscreen. A static
 * field records which instance owns the current drag; a drag ending off this object stops
 * rendering and pauses playback. Drag handling is gated by arePreviewMouseBehavioursActive, the
 * double press only by shouldMaximizeOnFullscreen.
 */
using Studio2.Scripts.Views.LibraryView.AssetVisualisation;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.Views.LibraryView
{
    public class RenderTextureCameraUserActions : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler, IPointerDownHandler
    {
        /// <summary>
        /// Static, so shared by every instance: the first to begin a drag keeps it until any drag
        /// ends.
        /// </summary>
        private static RenderTextureCameraUserActions draggingObject;
        
        [SerializeField] private RenderTextureCameraBase previewCamera;
        [SerializeField] private EntitiesPlayback entitiesPlayback;
        [SerializeField] private LibraryAssetEntry.LibraryTileEntry libraryTile;
        [SerializeField] private ToggleFullscreen toggleFullscreenScript;

        [SerializeField] private bool shouldMaximizeOnFullscreen = true;

        private bool isHovering;
        private float beforeDown = -1;

        [Header("Toggle")]
        [SerializeField] private bool arePreviewMouseBehavioursActive;
        
        public void OnBeginDrag(PointerEventData eventData) 
        {
            if (arePreviewMouseBehavioursActive)
            {
                if (!draggingObject)
                {
                    draggingObject = this;
                }
            }
        }

        public void OnDrag(PointerEventData eventData) 
        {
            if (arePreviewMouseBehavioursActive)
            {
                Vector2 positionDelta = eventData.delta;
                // The horizontal pixel delta is used directly as degrees about the pivot's local
                // up axis: 10 pixels right turns it 10 degrees.
                previewCamera.CameraPivotObject.Rotate(Vector3.up, positionDelta.x);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (arePreviewMouseBehavioursActive)
            {
                draggingObject = null;
                isHovering = eventData.hovered.Contains(gameObject);
                if (!isHovering)
                {
                    previewCamera.StopRender();
                    entitiesPlayback.Pause();
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!shouldMaximizeOnFullscreen) return;
            // beforeDown starts at -1, so the first press never toggles; presses at 2.0 s and 2.2
            // s give 0.2 < 0.3 and toggle.
            if (Time.time - beforeDown < .3f)
            {
                toggleFullscreenScript.ToggleFullScreen();
            }
            beforeDown = Time.time;
        }
    }
}
