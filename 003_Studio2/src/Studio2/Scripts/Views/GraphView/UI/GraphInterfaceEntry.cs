using System;
using System.Linq;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.GraphView;
using Assets.Studio2.Scripts.Views.GraphView.ComputeShaders;
using Entities.Abstractions;
using Entities.Abstractions.Generics;
using Entities.Animation.Actions;
using Entities.Animation.AnimXCurves;
using EntityTypes;
using Serilog;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models.Sources.Graph;
using StudioRuntimes;
using UnityEngine;

namespace Studio2.Scripts.Views.GraphView.UI
{
    /// <summary>
    /// One curve in the graph view. It hands the curve to the GPU drawer with a brush that matches
    /// the key type, and keeps one GraphKey per curve key in Keys. It also passes the key manager's
    /// selection and drag events on, raised from this entry.
    /// </summary>
    public class GraphInterfaceEntry : DataViewEntryWithProperty<TimeCurveContainer>, IGraphRefresh
    {
        // A list of the actual XAbsCurves
        public readonly EventList<GraphKey> Keys = new EventList<GraphKey>();

        // References
        [SerializeField] ComputeShaders.GraphCurvesDrawer graphCurvesDrawer;

        // The container for the keys
        [SerializeField] GameObject graphKeyContainer;

        // The key manager
        [SerializeField] GraphKeysManager graphKeysManager;

        // The curve brush that defines how we draw the curve
        BaseGraphCurveBrush graphBrush = null;

        // If we have specific data about the Key Type
        GraphKeyTypes keyType;

        // Logger
        Serilog.ILogger _logger;

        // Events
        /// <summary>
        /// Triggers whenever only this curve contains the select key
        /// </summary>
        public event EventHandler onSelectSingleKeyInThisEntry;
        public event EventHandler<GraphKey> onSelectedKeyAdded;
        public event EventHandler<GraphKey> onSelectedKeyRemoved;

        /// <summary>
        /// To communicate to the KeyPanel that we started dragging key points
        /// </summary>
        public event EventHandler<GraphKeyDragEventArgs> onKeyStartDragging;
        /// <summary>
        /// To communicate to the KeyPanel that we are dragging key points
        /// </summary>
        public event EventHandler<GraphKeyDragEventArgs> onKeyDragging;
        /// <summary>
        /// To communicate to the KeyPanel that we stopped dragging key points
        /// </summary>
        public event EventHandler<GraphKeyDragEventArgs> onKeyEndDragging;

        // The name extracted from the current curve
        protected override string ViewName => value.name;

        // The current value of the global key visibility
        EventVariable<bool> areGraphKeysVisible => StudioUIManager.config.isGraphKeysVisible;
        /// <summary>
        /// This is looked up on every access, so it always goes to the scene that is active at that
        /// moment.
        /// </summary>
        private IStudioScene activeScene => StudioRuntimeUnity.sceneManager.GetActiveIStudioScene();

        /// <summary>
        /// Awake:
        /// Creates the logger
        /// </summary>
        protected void Awake()
        {
            _logger = Entities.Abstractions.Helper.Logger
                .GetLogger<GraphInterfaceEntry>()
                .WithUnityContext(this);
        }

        /// <summary>
        /// OnEntryDestroyed:
        /// Un-Subscribes from the global key visibility and the key manager events
        /// </summary>
        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();

            if (areGraphKeysVisible != null)
            {
                areGraphKeysVisible.onValueChanged -= GlobalKeysVisible_onValueChanged;
            }
            // The null-conditional matters because this can run on an entry whose value was never
            // set. It undoes the subscription made at the end of OnEntryStart.
            if (value?.curve is FloatCurve curve) curve.onChangeRequested -= Curve_onChangeRequested;

            // If the prefab didn't set references up yet, we just return (prevents null ref exceptions)
            if (graphKeysManager is null)
            {
                // OnEntryStart subscribes these handlers through graphKeysManager, so without a
                // manager there is nothing to remove.
                return;
            }

            graphKeysManager.onOnlyThisKeySelected -= GraphKeysManager_onOnlyThisKeySelected;
            graphKeysManager.onSelectedKeyAdded -= GraphKeysManager_onKeyAddedToSelectedList;
            graphKeysManager.onSelectedKeyRemoved -= GraphKeysManager_onKeyRemovedFromSelectedList;

            graphKeysManager.onKeyStartedDragging -= GraphKeysManager_onKeyStartedDragging;
            graphKeysManager.onKeyEndedDragging -= GraphKeysManager_onKeyEndedDragging;
            graphKeysManager.onKeyDragging -= GraphKeysManager_onKeyDragging;
        }

        /// <summary>
        /// OnEntryStart:
        /// Configures the graph drawer with the correct type of curve brush and expand it to the size of the 
        /// graph.
        /// Subscribes to:
        ///     Global graph key visibility
        /// </summary>
        protected override void OnEntryStart() 
        {
            base.OnEntryStart();

            // Only FloatCurve curves get a brush and a key type. InitializeKeys reads keyType, so
            // this has to run before it.
            InitializeCorrectGraphBrushType();

            // Zero-to-one anchors with zero offsets make this rect exactly fill its parent.
            var rectTransform = this.GetRectTransform();
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMax = Vector2.zero;
            rectTransform.offsetMin = Vector2.zero;

            // Subscribe
            areGraphKeysVisible.onValueChanged += GlobalKeysVisible_onValueChanged;
            graphKeysManager.onOnlyThisKeySelected += GraphKeysManager_onOnlyThisKeySelected;
            graphKeysManager.onSelectedKeyAdded += GraphKeysManager_onKeyAddedToSelectedList;
            graphKeysManager.onSelectedKeyRemoved += GraphKeysManager_onKeyRemovedFromSelectedList;
            graphKeysManager.onKeyStartedDragging += GraphKeysManager_onKeyStartedDragging;
            graphKeysManager.onKeyEndedDragging += GraphKeysManager_onKeyEndedDragging;
            graphKeysManager.onKeyDragging += GraphKeysManager_onKeyDragging;
            // The manager is given Keys while the list is still empty. The keys that
            // InitializeKeys adds below then reach it through that same list.
            graphKeysManager.SetDataSource(Keys);
            if (value.curve is FloatCurve curve) curve.onChangeRequested += Curve_onChangeRequested;

            // Do any first-time start updates
            graphCurvesDrawer.SetGraphVisibility(value.visible);
            // The key container is active only while the curve is visible and keys are globally
            // shown.
            ChangeKeyVisibility(value.visible, areGraphKeysVisible.Value);

            // Create keys for anything we find
            InitializeKeys();
        }

        /// <summary>
        /// This function is called once at the start to determine which brush to use for the
        /// GPU drawing code
        /// </summary>
        private void InitializeCorrectGraphBrushType()
        {
            // Determine wich curve brush to use and set what kind of key we are using
            if (value.curve is FloatCurve && value.curve.keyType == CurveKeyType.Bezier)
            {
                graphBrush = new BezierTimeFloatGraphCurveBrush(value);
                keyType = GraphKeyTypes.TimeFloatBezierKey;
            }
            else if (value.curve is FloatCurve)
            {
                graphBrush = new LinearTimeFloatGraphCurveBrush(value);
                keyType = GraphKeyTypes.TimeFloatKey;
            }
            graphCurvesDrawer.SetBrush(graphBrush);
        }

        /// <summary>
        /// This method sends the coordinates (For times and heights) for a selection box (or single double click)
        /// to each of the child curves, which then select the keys within their range
        /// </summary>
        public void UpdateSelectionInKeys(float newStartTime, float newEndTime, float startValue, float endValue)
        {
            // We shouldn't do this logic unless the graph is visible AND the key visibility is true
            if (!value.visible || areGraphKeysVisible == false)
            {
                // A box selection is ignored while this curve's keys cannot be seen.
                return;
            }
            graphKeysManager.UpdateSelectionInKeys(newStartTime, newEndTime, startValue, endValue);
        }

        /// <summary>
        /// InitializeKeys:
        /// Uses the IAbsAnimationCurve from TimeCurveContainer to create GraphKeys to be displayed,
        /// The keys are stored in a list (full of GraphKeys) in this script.
        /// </summary>
        void InitializeKeys()
        {
            // Store how many keys we have
            var keyCount = value.curve.keyCount;
            // For each key, spawn an instance
            for (int i = 0; i < keyCount; i++)
            {
                // The first key that fails stops the loop, so the keys after it get no point. The
                // change event below is still raised.
                try
                {
                    // Get the key info from the curve
                    if (keyType == GraphKeyTypes.TimeFloatKey)
                    {
                        // Only the two FloatCurve key types add points. With any other keyType the
                        // loop adds nothing.
                        var keyInfo = new KeyInfo();
                        ((FloatCurve)value.curve).GetKeyInfo(i, ref keyInfo);
                        Keys.Add(new GraphKey() { keyInfo = keyInfo });
                    }
                    else if (keyType == GraphKeyTypes.TimeFloatBezierKey)
                    {
                        var keyInfo = new KeyInfo();
                        ((FloatCurve)value.curve).GetKeyInfo(i, ref keyInfo);
                        Keys.Add(new GraphKey() { keyInfo = keyInfo });
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to initialize key");
                    break;
                }
            }
            // Raised once after all keys are in, not once per key.
            RaiseOnValueChanged();
        }

        public void AddKey(float time, float height)
        {
            // No point is added here. The point appears when Curve_onChangeRequested sees that the
            // curve's key count differs from Keys.Count and rebuilds.
            activeScene.AddKey(null, value.curve as FloatCurve, new TimeLong(time), height);
        }

        public void DeleteSelectedKeys()
        {
            // call delete for only selected keys
            var deleted = graphKeysManager.GetSelectedKeyEntries().Select(x => x.value.keyInfo.index).OrderByDescending(i => i).ToList();
            // The indices are read before the manager clears the selection. They are then removed
            // from highest to lowest so that earlier removals don't shift the ones still to come.
            // For example, with keys 2 and 5 selected, 5 is removed first; removing 2 first would
            // turn the old 5 into 4.
            graphKeysManager.DeleteSelectedKeys();
            foreach (var index in deleted) (value.curve as FloatCurve)?.RemoveKey(index);
            // The remaining keys' indices must match the curve again before the next move or
            // delete uses them.
            ReindexKeys();
            RefreshPainting();
        }

        public void DeselectAllKeys()
        {
            graphKeysManager.DeselectAllKeys();
        }

        /// <summary>
        /// This method sets the visibility of the Bezier handles, which are the handles coming out of
        /// keys in a Bezier curve
        /// </summary>
        public void SetBezierHandleVisibility(bool visibility)
        {
            graphKeysManager.SetBezierHandlesGlobalVisibility(visibility);
        }

        // change key visibility
        void ChangeKeyVisibility(bool graphVisibility, bool globalKeyVisibility)
        {
            graphKeyContainer.SetActive(graphVisibility && globalKeyVisibility);
        }

        /// <summary>
        /// Re-Draw curves
        /// </summary>
        void RefreshPainting()
        {
            // The drawer is marked dirty before it is asked to repaint.
            graphCurvesDrawer.SetNeedsRefresh();
            graphCurvesDrawer.RefreshPainting();
        }

        /// <summary>
        /// Collects the selected keys when a key drag starts
        /// </summary>
        public void CommandStartKeyDragging()
        {
            var selectedGraphKeys = graphKeysManager
                .GetSelectedKeyEntries()
                .Select(x => x.value)
                .ToArray();
        }

        public void CommandEndKeyDragging()
        {
        }

        public void MoveSelectedKeys(GraphKeyDragEventArgs e)
        {
            // Get the selected GraphKeys
            var selectedGraphKeys = graphKeysManager.GetSelectedKeyEntries();
            // GetSelectedKeyEntries returns a copy, so selection changes during the moves don't
            // alter this loop.
            foreach (var keyEntry in selectedGraphKeys)
            {
                MoveKey(keyEntry, e);
            }
        }

        void MoveKey(GraphKeyEntry keyEntryToMove, GraphKeyDragEventArgs e)
        {
            GraphKey key = keyEntryToMove.value;
            // This is kept so the key can stay at its old time when the new time lands on another
            // key.
            var timeBeforeChanging = key.keyInfo.time.GetSeconds();
            var (newKeyTime, newKeyValue) = keyEntryToMove.CalculateMovingValues(e.relativeMovement);

            // In some cases where the height of the keyframe is very small in difference we don't want to update
            // the time of the key as that sometimes moves it to the same index each frame (Leading to no update of the graph)

            // We calculate the index of that new key if there is a key in that time occupied

            var keyInfo = new KeyInfo();
            // This finds which curve key sits nearest the new time, so the code can tell whether
            // the move would collide with another key.
            int index = value.curve.GetNearestIndex(new TimeLong(newKeyTime));
            (value.curve as FloatCurve).GetKeyInfo(index, ref keyInfo);

            // If the nearest key is the key itself, we can move it freely
            if (Equals(key.keyInfo.time, keyInfo.time))
            {
                // The nearest key is this key itself, so there is no collision and both time and
                // value follow the drag.
                SetKeyValueAndMoveItInCurve(key, newKeyTime, newKeyValue);
                return;
            }

            // If the new time is different from the curve time (Higher precision) we also set the times to be the same as we 
            // wouldn't update otherwise
            if (newKeyTime != keyInfo.time.GetSeconds())
            {
                // The new time does not fall exactly on the other key's time, so the key can take
                // it.
                SetKeyValueAndMoveItInCurve(key, newKeyTime, newKeyValue);
                return;
            }

            // Otherwise we disregard the value of newKeyTime and only update the value of the key
            SetKeyValueAndMoveItInCurve(key, timeBeforeChanging, newKeyValue);
        }

        public BaseGraphCurveBrush GetGraphBrush()
        {
            return graphBrush;
        }

        public void RefreshGraph()
        {
            RefreshPainting();
        }

        // Events
        private void GraphKeysManager_onBezierKeyAttributesChanged(object sender, GraphKey e)
        {
            RefreshPainting();
            RaiseOnValueChanged();
        }

        private void GraphKeysManager_onKeyStartedDragging(object sender, GraphKeyDragEventArgs e)
        {
            onKeyStartDragging?.Invoke(sender, e);
        }

        private void GraphKeysManager_onKeyDragging(object sender, GraphKeyDragEventArgs e)
        {
            onKeyDragging?.Invoke(sender, e);
        }

        private void GraphKeysManager_onKeyEndedDragging(object sender, GraphKeyDragEventArgs e)
        {
            onKeyEndDragging?.Invoke(sender, e);
        }

        private void SetKeyValueAndMoveItInCurve(GraphKey key, float newKeyTime, float newKeyValue)
        {
            // The value is written with SetKeyInfo while the index still points at this key.
            // MoveKey can reorder the keys afterwards.
            key.keyInfo.value = newKeyValue;
            (value.curve as FloatCurve)?.SetKeyInfo(key.keyInfo);
            // MoveKey needs the index from before the move, so it has to come before ReindexKeys.
            value.curve.MoveKey(key.keyInfo.index, new TimeLong(newKeyTime));
            key.keyInfo.time = new TimeLong(newKeyTime);
            ReindexKeys();
            RefreshPainting();

            RaiseOnValueChanged();
        }

        /// <summary>The shown keys follow the curve's key order after a key moved or went.</summary>
        private void ReindexKeys()
        {
            // Each index is found again from the key's time. Two keys with the same time would get
            // the same index.
            foreach (var key in Keys) key.keyInfo.index = value.curve.GetNearestIndex(key.keyInfo.time);
        }

        private void Curve_onKeyRemoved(object sender, GraphKey e)
        {
            int keyIndex = Keys.FindIndex(s => Equals(s, e));
            if (keyIndex >= 0 && keyIndex < Keys.Count)
            {
                Keys.RemoveAt(keyIndex);
            }

            RaiseOnValueChanged();
        }

        /// <summary>A key added to or taken from the curve (a double-click, an undo) gets or loses its point.</summary>
        private void Curve_onChangeRequested(object sender, TimeLong time)
        {
            // If the key count is unchanged, the existing points are kept. Otherwise all points
            // are dropped and rebuilt from the curve.
            if (value.curve.keyCount == Keys.Count) return;
            Keys.Clear();
            InitializeKeys();
        }

        private void GraphKeysManager_onKeyAddedToSelectedList(object sender, GraphKey e)
        {
            onSelectedKeyAdded.Invoke(this, e);
            RaiseOnValueChanged();
        }

        private void GraphKeysManager_onKeyRemovedFromSelectedList(object sender, GraphKey e)
        {
            onSelectedKeyRemoved.Invoke(this, e);
            RaiseOnValueChanged();
        }

        private void GlobalKeysVisible_onValueChanged(object sender, bool e)
        {
            // The argument order doesn't matter, because ChangeKeyVisibility only ANDs the two
            // values.
            ChangeKeyVisibility(e, value.visible);
            RaiseOnValueChanged();
        }

        private void GraphKeysManager_onOnlyThisKeySelected(object sender, EventArgs e)
        {
            // The sender is replaced with this entry so listeners can tell which curve holds the
            // single selected key.
            onSelectSingleKeyInThisEntry?.Invoke(this, EventArgs.Empty);
        }
    }
}
