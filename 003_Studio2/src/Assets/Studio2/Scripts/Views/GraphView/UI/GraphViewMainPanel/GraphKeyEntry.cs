/*
 * Displays one graph key as a dot inside its parent rect. Each LateUpdate maps the key's time and
 * value onto the parent's width and height using the graph settings. The dot is shown only while
 * the key lies inside the visible range, with a material that depends on selection. Drag events
 * from a GraphKeyDragController are forwarded with a movement relative to the dot, and the
 * animator is paused during the drag, then returned to its earlier time and play state.
 * CalculateMovingValues turns such a movement back into a time and a value.
 */
using CommunityToolkit.Mvvm.Input;
using Entities.Animator;
using Studio2.Scripts.Models.Sources.Graph;
using Studio2.Scripts.Models.Sources.Graph.GraphSettings;
using System;
using TimeSpan = System.TimeSpan;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.GraphView.UI
{
    public class GraphKeyEntry : DataViewEntryWithProperty<GraphKey>, IGraphRefresh, IPointerDownHandler, IPointerClickHandler
    {
        /// <summary>
        /// Linear keys become TimeFloatKey and all others TimeFloatBezierKey; only bezier keys can
        /// show handles.
        /// </summary>
        private GraphKeyTypes keyType = GraphKeyTypes.TimeFloatKey;
        private RectTransform parentRectTransform;
        private GraphKeyDragController dragController;

        [HeaderAttribute("Editor")]
        [SerializeField] private UI ui;
        
        public event EventHandler<PointerEventData> onGraphKeyEntryClicked;
        public event EventHandler<GraphKeyDragEventArgs> onGraphKeyBeginDragging;
        public event EventHandler<GraphKeyDragEventArgs> onGraphKeyEndedDragging; 
        public event EventHandler<GraphKeyDragEventArgs> onGraphKeyDragging; 
        private bool globalBezierHandlesVisibility = true;
        public bool isLocalSelectedValue { get; private set; } = false;
        
        /// <summary>
        /// The name comes from the key's hash code, not from any key field.
        /// </summary>
        protected override string ViewName => value.GetHashCode().ToString();

        /// <summary>
        /// Evaluated on every access rather than cached.
        /// </summary>
        private IGraphSettings graphSettings => StudioUIManager.config.graphSettings;

        private void LateUpdate()
        {
            // Repositions every frame, so the dot follows zoom and parent resizes without needing
            // extra events.
            RefreshPosition();
        }

        /// <summary>
        /// Every subscription made in OnEntryStart is removed here; the two lists must stay paired,
        /// or handlers outlive the entry.
        /// </summary>
        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            GraphKey key = value;
            this.onValueChanged -= GraphKeyEntry_onValueChanged;
            this.graphSettings.onValueChanged -= GraphSettings_onValueChanged;
            this.dragController.onGraphKeyBeginDragging -= DragController_onGraphKeyBeginDragging;
            this.dragController.onGraphKeyDragging -= DragController_onGraphKeyDragging;
            this.dragController.onGraphKeyEndedDragging -= DragController_onGraphKeyEndedDragging;
        }

        /// <summary>
        /// Handles count as visible only when the global flag and local selection are both set and
        /// the key is bezier.
        /// </summary>
        public bool IsBezierHandlesVisible => globalBezierHandlesVisibility && isLocalSelectedValue && keyType == GraphKeyTypes.TimeFloatBezierKey;

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            // Caches the parent rect before anything positions the dot.
            GetParentRectTransform();
            dragController = GetComponent<GraphKeyDragController>();
            if (value.keyInfo.linearInterpolation)
            {
                keyType = GraphKeyTypes.TimeFloatKey;
            }
            else
            {
                keyType = GraphKeyTypes.TimeFloatBezierKey;
            }

            this.onValueChanged += GraphKeyEntry_onValueChanged;
            this.graphSettings.onValueChanged += GraphSettings_onValueChanged;
            this.dragController.onGraphKeyBeginDragging += DragController_onGraphKeyBeginDragging;
            this.dragController.onGraphKeyDragging += DragController_onGraphKeyDragging;
            this.dragController.onGraphKeyEndedDragging += DragController_onGraphKeyEndedDragging;
            // Sets visibility and material before the first positioning and value-change event.
            UpdateDotVisibilityAndMaterial();

            RefreshPosition();
            RaiseOnValueChanged();
        }


        private EventVariable<WorldAnimatorController> worldAnimatorControllerEventVariable;
        /// <summary>
        /// Must be called before any drag starts, because the drag handlers dereference this
        /// variable's Value.
        /// </summary>
        public void UpdateWorldAnimatorController(EventVariable<WorldAnimatorController> worldAnimatorController)
        {
            this.worldAnimatorControllerEventVariable = worldAnimatorController;
        }

        EntityTypes.TimeLong beforeTime;
        bool beforeRunning = false;
        /// <summary>
        /// Remembers whether the animator was playing and at what time, then pauses it for the
        /// length of the drag; the begin event carries zero movement.
        /// </summary>
        private void DragController_onGraphKeyBeginDragging(object sender, PointerEventData eventData)
        {
            beforeRunning = worldAnimatorControllerEventVariable.Value.isPlaying;
            beforeTime = worldAnimatorControllerEventVariable.Value.currentTime;
            worldAnimatorControllerEventVariable.Value.Pause();
            onGraphKeyBeginDragging?.Invoke(this, new GraphKeyDragEventArgs{relativeMovement = Vector2.zero});
        }

        private void DragController_onGraphKeyDragging(object sender, PointerEventData eventData)
        {
            // Pointer position minus the parent's world position and the dot's local position:
            // pointer (300,200), parent at (100,100) and dot at (150,50) give (50,50).
            Vector2 relativeMovement = eventData.position - new Vector2(GetParentRectTransform().position.x, GetParentRectTransform().position.y)
                                       - new Vector2(transform.localPosition.x, transform.localPosition.y);
            onGraphKeyDragging?.Invoke(sender, new GraphKeyDragEventArgs{relativeMovement = relativeMovement});
        }
        private void DragController_onGraphKeyEndedDragging(object sender, PointerEventData eventData)
        {
            Vector2 relativeMovement = eventData.position - new Vector2(GetParentRectTransform().position.x, GetParentRectTransform().position.y)
                                       - new Vector2(transform.localPosition.x, transform.localPosition.y);
            
            // Restores the time saved at drag start and restarts playback only if it was playing
            // then.
            worldAnimatorControllerEventVariable.Value.GoTo(beforeTime, false);
            if (beforeRunning)
            {
                worldAnimatorControllerEventVariable.Value.Play();    
            }
            onGraphKeyEndedDragging?.Invoke(sender, new GraphKeyDragEventArgs{relativeMovement = relativeMovement});
        }

        public (float, float) CalculateMovingValues(Vector2 relativeMovement)
        {
            // Adds the movement to the dot's position and scales it back into graph units. With
            // width 400, 10 s starting at 2 s and x 100, the time is 4.5 s. With height 200, a
            // span of 4 starting at -2 and y 50, the value is -1.
            Vector2 position = transform.localPosition + new Vector3(relativeMovement.x, relativeMovement.y);
            Rect parentRect = GetParentRectTransform().rect;
            float width = parentRect.width;
            float height = parentRect.height;
            float timeInSeconds = (position.x / width) * graphSettings.totalDuration + graphSettings.minTime;
            float valuePosition = (position.y / height) * graphSettings.totalHeight + graphSettings.minHeight;
            return (timeInSeconds, valuePosition);
        }

        private void UpdateDotVisibilityAndMaterial()
        {
            // Skipped when the dot image or its GameObject is missing.
            if (ui.texture != null && ui.texture.gameObject != null)
            {
                ui.texture.gameObject.SetActive(IsVisible());
                ui.texture.material = this.isLocalSelectedValue? ui.selectedMat : ui.defaultMat;
            }
        }

        private bool IsVisible()
        {
            // The bounds are exclusive, so a key exactly at minHeight, maxHeight, minTime or
            // maxTime is hidden.
            if (value.keyInfo.value > graphSettings.minHeight && value.keyInfo.value < graphSettings.maxHeight)
            {
                if (value.keyInfo.time < (double)(float)graphSettings.maxTime && value.keyInfo.time > (double)(float)graphSettings.minTime)
                {
                    return true;
                }
            }

            return false;
        }

        public void SetLocalSelected(bool isSelected)
        {
            this.isLocalSelectedValue = isSelected;
            // Raising the value change runs GraphKeyEntry_onValueChanged, which swaps the dot
            // material.
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Has the EventHandler shape and defers RefreshPosition to the main thread, where Unity
        /// transform changes must happen.
        /// </summary>
        private void RunRefreshPosition(object sender, EventArgs args)
        {
            AsyncThread.RunOnMainThread(RefreshPosition);
        }

        private void RefreshPosition()
        {
            Rect parentRect = GetParentRectTransform().rect;
            float width = parentRect.width;
            float height = parentRect.height;
            float horizontalPosition = 0;
            // A zero duration or height leaves that coordinate at 0 instead of dividing by zero;
            // time 4.5 in 2 to 12 gives 0.25, which is x 100 on a 400-wide parent.
            if (graphSettings.totalDuration != 0)
            {
                horizontalPosition = ((value.keyInfo.time-(double)(float)graphSettings.minTime).GetSeconds() / graphSettings.totalDuration);
            }

            float verticalPosition = 0;
            if (graphSettings.totalHeight != 0)
            {
                verticalPosition = (value.keyInfo.value - graphSettings.minHeight) / graphSettings.totalHeight;
            }
            transform.localPosition = new Vector3(horizontalPosition * width, verticalPosition * height, 0);
        }

        public void SetBezierHandlesGlobalVisibility(bool visible)
        {
            // Ignored for linear keys, whose flag stays unchanged.
            if (this.keyType == GraphKeyTypes.TimeFloatBezierKey)
            {
                globalBezierHandlesVisibility = visible;
                RaiseOnValueChanged();
            }
        }

        private RectTransform GetParentRectTransform()
        {
            // this != null uses Unity's equality, which is false once the object is destroyed; the
            // parent is looked up once and then cached.
            if (this.parentRectTransform == null && this!=null)
            {
                this.parentRectTransform = UnityHelper.GetRectTransform(this.transform.parent);
            }

            return this.parentRectTransform;
        }

        public void RefreshGraph()
        {
            RefreshPosition();
        }

        #region EventHandlers

        public void OnPointerDown(PointerEventData eventData)
        {
        }

        private void GraphSettings_onValueChanged(object sender, EventArgs e)
        {
            // A settings change can move the visible range, so visibility is recomputed.
            UpdateDotVisibilityAndMaterial();
        }
        private void GraphKeyEntry_onValueChanged(object sender, EventArgs e)
        {
            UpdateDotVisibilityAndMaterial();
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            onGraphKeyEntryClicked?.Invoke(this, eventData);
        }

        #endregion
        /// <summary>
        /// Inspector references for the dot image, the bezier handle objects and the two dot
        /// materials.
        /// </summary>
        [Serializable]
        public class UI
        {
            public Image texture;
            public GameObject inHandle;
            public GameObject outHandle;
            public Material selectedMat;
            public Material defaultMat;
        }
    }
}
