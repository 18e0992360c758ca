using UnityEngine;
using UnityEngine.EventSystems;
using Serilog;
using Studio.Scripts.Jalvorix.UI;
using Entities.Animation.AnimXCurves;
using EntityTypes;
using Entities.Abstractions;
using Entities.Abstractions.Generics;
using Entities.Animator;
using Studio2.Scripts.Models.Sources.Graph.GraphSettings;
using Studio2.Scripts.UI.MouseBehaviours;
using Studio2.Scripts.DependencyInjection;
using Assets.Studio2.Scripts.Views.GraphView;
using Assets.Studio2.Scripts.Views.GraphView.UI;
using Assets.Studio2.Scripts.Managers;

namespace Studio2.Scripts.Views.GraphView.UI
{
    /// <summary>
    /// Pointer input for the curve graph. Middle-drag pans time and height, scroll zooms height, a
    /// left press draws a selection box, and a double-click adds a key to the nearest visible
    /// curve.
    /// </summary>
    public class GraphInteractionsController : SerializedPropertyBase,
        IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler, IPointerUpHandler, IPointerDownHandler
    {
        private float scrollSensitivity => (float)StudioUIManager.config.graphSettings.graphScrollIntensity;
        private IGraphSettings graphSettings => StudioUIManager.config.graphSettings;
        private IUIScaler uiScaler => UIScaler.instance;

        // the key selection
        [Header("References")]
        [SerializeField] RectTransform selectionUI;
        [SerializeField] GraphElementsManager elementsManager;
        [SerializeField] DoubleClickUIBehaviour doubleClickUIBehaviour;

        // key so that we can control the dragging
        bool dragging;
        private RectTransform rectTransform;
        /// <summary>
        /// Local copy of the elements manager's entries, kept in step only by the added and removed
        /// events. Entries reported before Awake subscribes are not tracked.
        /// </summary>
        EventList<GraphInterfaceEntry> graphEntries = new EventList<GraphInterfaceEntry>();
        private bool doubleClicked;
        private bool selecting;
        private Vector3 selectionStart;
        [StudioInject(StudioInjectionKey.WorldAnimatorController)]
        public EventVariable<WorldAnimatorController> worldAnimationControllerEventVariable;

        // the logger
        Serilog.ILogger _logger;

        /// <summary>
        /// Awake:
        /// Configures the UI
        /// Subscribes to:
        ///     the list of new and removed curves
        ///     double click events from the double click controller
        /// </summary>
        protected override void Awake()
        {
            // Configure the UI
            base.Awake();
            // find the logger
            _logger = global::Entities.Abstractions.Helper.Logger
                .GetLogger<GraphInteractionsController>()
                .WithUnityContext(this);
            // Each subscription here is removed in OnDestroy; keep both lists in step.
            elementsManager.onGraphEntryAdded += ElementsManager_onGraphEntryAdded;
            elementsManager.onGraphEntryRemoved += ElementsManager_onGraphEntryRemoved;
            doubleClickUIBehaviour.onDoubleClick += DoubleClickUIBehaviour_onDoubleClick;
        }

        void Start()
        {
            // Configure the UI
            selectionUI.gameObject.SetActive(false);
            // rectTransform is only set here, so the drag, selection and double-click handlers
            // rely on Start having run.
            rectTransform = UnityHelper.GetRectTransform(this);
        }

        private void OnDestroy()
        {
            elementsManager.onGraphEntryAdded -= ElementsManager_onGraphEntryAdded;
            elementsManager.onGraphEntryRemoved -= ElementsManager_onGraphEntryRemoved;
            doubleClickUIBehaviour.onDoubleClick -= DoubleClickUIBehaviour_onDoubleClick;
        }

        /// <summary>
        /// Returns the [0, 1] time of the home graph animator
        /// </summary>
        public float NormalizedTime => worldAnimationControllerEventVariable.Value?.normalizedTime ?? 0;

        /// <summary>
        /// To drag the graph
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            // Only the middle button pans; the left button belongs to the selection box.
            if (eventData.button != PointerEventData.InputButton.Middle)
            {
                return;
            }

            dragging = true;
        }

        /// <summary>
        /// While doubleClicked is set, drags neither pan nor select. OnEndDrag or OnPointerUp
        /// clears it, so a double-click does not also move the view.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            // If we have double clicked we want to cancel dragging to make it easier to click
            if (doubleClicked) return;

            // If we are supposed to be selecting we update the selection
            if (selecting)
            {
                UpdateSelectionUISize(eventData.position);
                UpdateKeySelection(eventData.position);
            }

            if (dragging)
            {
                // Recieve the drag and move the visible time
                Vector3 movement = eventData.delta;
                // Screen pixels are divided by the scale factor, then taken as a share of the
                // panel width. With a duration of 10 and a panel 500 wide, a 50-unit drag shifts
                // the view by 1. Min and max move by the same amount, so the visible duration
                // stays the same. The shift is subtracted, so the content follows the pointer.
                float xMovement = movement.x / uiScaler.GetScaleFactor();
                float moveAmount = graphSettings.totalDuration * (xMovement / rectTransform.rect.width);
                // Update the graph settings using the set functions
                graphSettings.SetMinTime(graphSettings.minTime.Value - moveAmount);
                graphSettings.SetMaxTime(graphSettings.maxTime.Value - moveAmount);

                // Do the same but for the visible curve heights
                float yMovement = movement.y / uiScaler.GetScaleFactor();
                // The same mapping for height, also subtracted from both ends so the visible
                // height is kept.
                float moveAmountY = graphSettings.totalHeight * (yMovement / rectTransform.rect.height);
                graphSettings.SetHeightValues(graphSettings.minHeight.Value - moveAmountY,
                    graphSettings.maxHeight.Value - moveAmountY);
            }
        }

        void UpdateSelectionUISize(Vector3 mousePosition)
        {
            // Update the selection UI to reflect the start and endpoints of the "selection box"
            Vector3 endPosition = mousePosition;
            // Min and max normalise the corners, so dragging up or left from the start still gives
            // a positive size.
            var lowerLeft = new Vector3(Mathf.Min(endPosition.x, selectionStart.x), Mathf.Min(endPosition.y, selectionStart.y), 0);
            var upperRight = new Vector3(Mathf.Max(endPosition.x, selectionStart.x), Mathf.Max(endPosition.y, selectionStart.y), 0);

            selectionUI.position = lowerLeft;
            // position is in screen pixels but sizeDelta is in canvas units, hence the division by
            // the scale factor.
            selectionUI.sizeDelta = new Vector2(upperRight.x - lowerLeft.x, upperRight.y - lowerLeft.y) / (uiScaler.GetScaleFactor());
        }

        /// <summary>
        /// To drop the drag
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            dragging = false;
            doubleClicked = false;
        }

        /// <summary>
        /// Scroll control, sets the current height of the visible panrt of the graph
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
            // Each notch trims 10% of totalHeight, times sensitivity, from both ends. With
            // totalHeight 20 and sensitivity 1, one notch up raises min by 2 and lowers max by 2,
            // zooming in; scrolling down widens the view.
            float scrollValue = (eventData.scrollDelta.y * scrollSensitivity);
            float deltaHeight = graphSettings.totalHeight * 0.1f * scrollValue;

            graphSettings.SetHeightValues(graphSettings.minHeight.Value + deltaHeight, graphSettings.maxHeight.Value - deltaHeight);

            RaiseOnValueChanged();
        }

        /// <summary>
        /// When the graph is double clicked, we should add a keyframe
        /// </summary>
        private void DoubleClickUIBehaviour_onDoubleClick(object sender, PointerEventData eventData)
        {
            // Set our variable regarding double click so the drag controller knows
            doubleClicked = true;

            // Sample the current scale factor so we know how to react to input
            float scaleFactor = uiScaler.GetScaleFactor();

            // Find the offsets for the graph section
            var offset = transform.position;
            var panelRect = rectTransform.rect;

            // Find the position of the double-click in relation to the CurveEditorPanel 
            var distanceVector = eventData.position - new Vector2(offset.x, offset.y);
            // Offsets are measured from this transform's position, which is taken as the point of
            // minTime and minHeight. The mapping is the same as for dragging.
            var offsetPositionX = distanceVector.x / scaleFactor;
            var xValue = (float)graphSettings.minTime + graphSettings.totalDuration * (offsetPositionX / panelRect.width);
            var offsetPositionY = distanceVector.y / scaleFactor;
            var yValue = (float)graphSettings.minHeight + graphSettings.totalHeight * (offsetPositionY / panelRect.height);

            // Find which of the visible graphs are closest to the click they made
            float closestHeight = float.MaxValue;
            IAnimationCurve closestCurve = null;
            GraphInterfaceEntry closestGraphParent = null;
            // Picks the nearest curve by vertical distance at the clicked time; hidden curves are
            // skipped. On a tie the first entry is kept because the comparison is strict.
            foreach (var graphInterfaceEntry in graphEntries)
            {
                if (!graphInterfaceEntry.value.visible) continue;

                // Find the height of the currently inspected graph
                var currentHeight = graphInterfaceEntry.GetGraphBrush().GetColumnHeight(0, xValue);
                // Store the graph it is nearest
                if (Mathf.Abs(currentHeight - yValue) < closestHeight)
                {
                    closestHeight = Mathf.Abs(currentHeight - yValue);
                    closestCurve = graphInterfaceEntry.value.curve;
                    closestGraphParent = graphInterfaceEntry;
                }
            }

            // If we have found the closest curve (and its viable), add a new key to it
            if (closestCurve != null && closestGraphParent != null)
            {
                // since we don't want to create a bunch of keys instantly in the same spot, we are first making sure the double click was a MISS so to speak
                var timeLongX = new TimeLong(xValue);
                // The check compares TimeLong values exactly, so a click close to an existing key,
                // but not on its time, still adds a key.
                var nearestIndex = closestCurve.GetNearestIndex(timeLongX);
                var keyInfo = new KeyInfo();
                (closestCurve as FloatCurve).GetKeyInfo(nearestIndex, ref keyInfo);
                // It was a miss, add the key
                if (keyInfo.time != timeLongX)
                {
                    closestGraphParent.AddKey(xValue, yValue);
                }
            }
        }

        /// <summary>
        /// This method resets the double click variable
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            // Clears every gesture state; this is where a double-click stops blocking drags.
            doubleClicked = false;
            dragging = false;
            selecting = false;
            selectionUI.gameObject.SetActive(false);
        }

        /// <summary>
        /// This method starts a selection of several keys
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerDown(PointerEventData eventData)
        {
            // Only the left button starts a box; middle presses are left to the pan drag.
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Setup the selection box and start the selection
            selectionUI.gameObject.SetActive(true);
            selecting = true;
            // The start point is in screen pixels, the same space as later drag positions. The
            // zero-size box drawn on the press already updates the key selection.
            selectionStart = eventData.position;
            UpdateSelectionUISize(eventData.position);
            UpdateKeySelection(eventData.position);
        }

        /// <summary>
        /// Turns the box corners into time and value ranges with the same mapping as the
        /// double-click. Each entry gets the same ranges and decides which of its keys fall inside.
        /// </summary>
        public void UpdateKeySelection(Vector3 endPosition)
        {
            var lowerLeft = new Vector2(Mathf.Min(endPosition.x, selectionStart.x), Mathf.Min(endPosition.y, selectionStart.y));
            var upperRight = new Vector2(Mathf.Max(endPosition.x, selectionStart.x), Mathf.Max(endPosition.y, selectionStart.y));

            float scaleFactor = uiScaler.GetScaleFactor();

            // Find the offsets for the graph section
            var offset = transform.position;
            var panelRect = rectTransform.rect;

            // Lower X and Y (LowerLeft), which is used to find the start of the selection box
            var distanceVector = lowerLeft - new Vector2(offset.x, offset.y);
            var offsetPositionX = distanceVector.x / scaleFactor;
            var LowerLeftTimeValue = (float)graphSettings.minTime + graphSettings.totalDuration * (offsetPositionX / panelRect.width);
            var offsetPositionY = distanceVector.y / scaleFactor;
            var LowerLeftHeightValue = (float)graphSettings.minHeight + graphSettings.totalHeight * (offsetPositionY / panelRect.height);

            // Higher X and Y (UpperRight), which is used to find the end of the selection box
            Vector2 distanceVector2 = upperRight - new Vector2(offset.x, offset.y);
            float offsetPositionX2 = distanceVector2.x / scaleFactor;
            float UpperRightTimeValue = (float)graphSettings.minTime + graphSettings.totalDuration * (offsetPositionX2 / panelRect.width);
            float offsetPositionY2 = distanceVector2.y / scaleFactor;
            float UpperRightHeightValue = (float)graphSettings.minHeight + graphSettings.totalHeight * (offsetPositionY2 / panelRect.height);

            foreach (var entry in graphEntries)
            {
                float newStartTime = LowerLeftTimeValue;
                float newEndTime = UpperRightTimeValue;

                // Selecting while the shift key is down is not supported
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    _logger.Error("Method for selecting with multiple Shift keys pressed not implemented");
                }
                else
                {
                    entry.UpdateSelectionInKeys(newStartTime, newEndTime, LowerLeftHeightValue, UpperRightHeightValue);
                }
            }
        }

        /// <summary>
        /// graphEntries changes only through these two handlers.
        /// </summary>
        private void ElementsManager_onGraphEntryAdded(object sender, GraphInterfaceEntry e)
        {
            graphEntries.Add(e);
        }

        private void ElementsManager_onGraphEntryRemoved(object sender, GraphInterfaceEntry e)
        {
            graphEntries.Remove(e);
        }
    }

}
