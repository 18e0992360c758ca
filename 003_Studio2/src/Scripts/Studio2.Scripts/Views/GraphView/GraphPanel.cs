/*
 * Builds the graph panel's data from the current scene selection. A selected live action, or the
 * active clip, is turned into layer containers of time curves that feed the layer-entry list.
 * Curves the user marks visible are gathered into a second list that feeds the graph drawing.
 * Scene presenter events and the details panel type decide which source is shown. Each rebuild
 * clears both lists first, so visible curves are dropped whenever the source changes. Most state
 * changes end with RaiseOnValueChanged so bound views re-read the exposed properties.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.GraphView;
using Assets.Studio2.Scripts.Views.GraphView.UI;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.Layers;
using Entities;
using Entities.Abstractions.Generics;
using Studio2.Scripts.Models.Sources.Graph;
using Assets.Studio2.Scripts.Views.SceneView;
using UnityEngine;
using AnimationClip = Entities.Animation.AnimationClip;

namespace Studio2.Scripts.Views.GraphView.UI
{
    public class GraphPanel : SerializedPropertyBase
    {
        [SerializeField] GraphViewLayerEntryElementsManager layerEntriesManager;
        [SerializeField] GraphElementsManager graphElementsManager;

        /// <summary>
        /// Both lists are handed to their managers in Awake and are only changed in place
        /// afterwards, so the managers always see the current contents.
        /// </summary>
        readonly EventList<LayerContainer> _currentTopLevelElements = new EventList<LayerContainer>();
        readonly EventList<TimeCurveContainer> _currentlyVisibleCurves = new EventList<TimeCurveContainer>();

        GraphPanelContentEnum _selectedGraphPanel;
        DetailsPanelType _currentDetailsPanelTypeSelected;
        AnimationClip _activeMotion;
        BaseLiveAction _selectedLiveAction;
        Entity _selectedEntity;

        protected override void Awake()
        {
            base.Awake();
            layerEntriesManager.SetDataSource(_currentTopLevelElements);
            graphElementsManager.SetDataSource(_currentlyVisibleCurves);

            // Seeds the cached type so the first change notification can be compared against it.
            _currentDetailsPanelTypeSelected = StudioUIManager.config.detailsPanelType.Value;
            StudioUIManager.config.detailsPanelType.onValueChanged += DetailsPanelType_onValueChanged;

            ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onActiveMotionChanged += ScenePresenter_onActiveMotionChanged;
            layerEntriesManager.onCurveEntryVisibilityChange += CurveEntriesManager_onCurveEntryVisibilityChange;
        }

        protected void OnDestroy()
        {
            StudioUIManager.config.detailsPanelType.onValueChanged -= DetailsPanelType_onValueChanged;
            ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onActiveMotionChanged -= ScenePresenter_onActiveMotionChanged;
            layerEntriesManager.onCurveEntryVisibilityChange -= CurveEntriesManager_onCurveEntryVisibilityChange;

        }

        void SetCurrentLayerElements(BaseAction currentAction)
        {
            // Clearing first drops the previous layers along with any curves the user had made
            // visible.
            ClearElementLists();

            _currentTopLevelElements.AddRange(CreateLayerContainersFromAction(currentAction));

            RaiseOnValueChanged();
        }

        void SetCurrentTakeLayers(BaseClip currentTake)
        {
            ClearElementLists();

            _currentTopLevelElements.AddRange(CreateLayerContainersFromTake(currentTake));
            RaiseOnValueChanged();
        }

        void ClearElementLists()
        {
            _currentlyVisibleCurves.Clear();
            _currentTopLevelElements.Clear();
        }

        EventList<LayerContainer> CreateLayerContainersFromAction(BaseAction action)
        {
            EventList<LayerContainer> generatedLayers = new EventList<LayerContainer>();

            // An action has no layer of its own, so its curves sit under one container with a null
            // layer.
            LayerContainer actionLayerContainer = new LayerContainer(null, CreateTimeCurveContainersFromAction(action));
            generatedLayers.Add(actionLayerContainer);

            return generatedLayers;
        }

        EventList<LayerContainer> CreateLayerContainersFromTake(BaseClip take)
        {
            // Callers must pass a clip; SetActiveMotion only calls through when the motion is set.
            if (take == null)
            {
                throw new ArgumentNullException("BaseClip", "BaseClip input should not be null");
            }

            EventList<LayerContainer> generatedLayers = new EventList<LayerContainer>();

            foreach (BaseLayer layer in take.GetLayers())
            {
                LayerContainer layerContainer = new LayerContainer(layer, CreateTimeCurveContainersFromAction(layer.action));
                generatedLayers.Add(layerContainer);
            }

            return generatedLayers;
        }

        EventList<TimeCurveContainer> CreateTimeCurveContainersFromAction(BaseAction action)
        {
            var createdContainers = new EventList<TimeCurveContainer>();
            // Anything that is not a TimeAction, null included, yields an empty list.
            var timeAction = action as TimeAction;

            if (timeAction != null)
            {
                foreach (var curve in timeAction.fCurves.GetAllCurves())
                {
                    var path = curve.path;
                    // Curves without a path, and any whose path mentions MCUSensorComponent, are
                    // left out of the graph.
                    if (path == null || path.Contains("MCUSensorComponent"))
                    {
                        continue;
                    }

                    var newContainer = new TimeCurveContainer(curve, path);
                    createdContainers.Add(newContainer);
                }
            }
            return createdContainers;
        }

        void DetailsPanelType_onValueChanged(object sender, DetailsPanelType e)
        {
            // A repeat of the current type is ignored, so the lists are not rebuilt for it.
            if (_currentDetailsPanelTypeSelected == e)
            {
                return;
            }

            _currentDetailsPanelTypeSelected = e;

            // Action shows the selected live action, and a null one gives a single empty
            // container. Clip shows the active motion. Other types only notify.
            if (e == DetailsPanelType.Action)
            {
                SetCurrentLayerElements(_selectedLiveAction);
            }
            else if (e == DetailsPanelType.Clip)
            {
                SetCurrentTakeLayers(_activeMotion);
            }

            RaiseOnValueChanged();
        }

        void ScenePresenter_onSelectedSceneItemChanged(object sender, SelectedSceneItemChangedEventArgs e)
        {
            // Reset on every selection change, so a later switch to the Action view shows nothing
            // unless an action is selected. The lists themselves are only rebuilt here when an
            // action is picked.
            _selectedLiveAction = null;
            _selectedEntity = e.NewSelectedEntity;

            if (e.NewSelectedItem?.ItemType == StudioRuntimes.Utilities.SceneElementType.Action)
            {
                _selectedLiveAction = ScenePresenter.instance.LiveInputHandler.GetSceneElement(e.NewSelectedItem.Guid);
                SetCurrentLayerElements(_selectedLiveAction);
            }
        }

        void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs args)
        {
            // Clip changes and motion changes are handled identically.
            SetActiveMotion(args.ActiveMotion);
        }
        
        void ScenePresenter_onActiveMotionChanged(object sender, ActiveMotionChangedEventArgs args)
        {
            SetActiveMotion(args.ActiveMotion);
        }

        void SetActiveMotion(AnimationClip activeMotion)
        {
            _activeMotion = activeMotion;

            // A null motion is stored, but the layers currently shown stay in place.
            if (_activeMotion != null)
            {
                SetCurrentTakeLayers(_activeMotion);
            }
        }

        void CurveEntriesManager_onCurveEntryVisibilityChange(object sender, TimeCurveContainer curveContainer)
        {
            // Curves are matched by the wrapped curve rather than the container. One curve is
            // therefore added only once, and any container wrapping it can remove it.
            if (curveContainer.visible)
            {
                if (!_currentlyVisibleCurves.Exists(c => c.curve == curveContainer.curve))
                {
                    _currentlyVisibleCurves.Add(curveContainer);
                    curveContainer.visible.Value = true;
                    RaiseOnValueChanged();
                }
            }
            else if (_currentlyVisibleCurves.Exists(c => c.curve == curveContainer.curve))
            {
                var container = _currentlyVisibleCurves.Find(c => c.curve == curveContainer.curve);
                _currentlyVisibleCurves.Remove(container);
                curveContainer.visible.Value = false;
                RaiseOnValueChanged();
            }
        }
        
        public string SelectedElementName =>
            _selectedEntity == null ? "No entity selected" : ((Entities.ISceneElement)_selectedEntity).name;

        public bool HasVisibleKeys => StudioUIManager.config.isGraphKeysVisible.Value;

        /// <summary>
        /// Numeric index of the chosen panel, for a view that switches between panel contents.
        /// </summary>
        public int GraphPanelIndex => (int)_selectedGraphPanel;

        public void SelectVisiblePanel(GraphPanelContentEnum panel)
        {
            _selectedGraphPanel = panel;
            RaiseOnValueChanged();
        }

        public void ToggleKeyVisibility()
        {
            StudioUIManager.config.isGraphKeysVisible.Value =
                !StudioUIManager.config.isGraphKeysVisible.Value;
            RaiseOnValueChanged();
        }
    }
}
