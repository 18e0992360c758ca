/*
 * Keeps the studio's shared UI state as observable values and derives from it the current
 * UiContext, the screen mode listeners react to. Setters change one piece of state and recompute
 * the context when that piece feeds into it. The canvas and dashboard panel change events and
 * scene tab clicks also trigger a recompute. The class also answers whether an action or a
 * calibration may run, given the loading, recording, calibration and actor profile edit state.
 */
using System;
using Studio2.Scripts.Views.LibraryView;
using EntityMathematics;
using Entities;

namespace Studio2.Scripts.Managers
{
    public class UiContextManager : IDisposable
    {
        /// <summary>
        /// Raised through FireOnSceneTabClickedEvent with the clicked scene id. The manager
        /// subscribes to it itself, so a tab click recomputes the context.
        /// </summary>
        public event EventHandler<string> onSceneTabClicked;

        [Serializable]
        public enum UiContext
        {
            Undefined,
            DefaultContext,
            DashboardContext,
            DashboardProjectsContext,
            DashboardScenesContext,
            SceneContext,
            LiveViewContext,
            ClipViewContext,
            MotionLibraryContext,
            LibraryAssetPreviewContext,
        }

        /// <summary>
        /// Listeners get read-only IEventVariable views, and writes go through the Set methods,
        /// which also recompute the context where needed.
        /// </summary>
        public IEventVariable<UiContext> uiContext => _uiContext;
        public IEventVariable<MainStudioCanvas> mainStudioCanvas => _mainStudioCanvas;
        public IEventVariable<bool> sceneInReadOnlyMode => _sceneInReadOnlyMode;
        public IEventVariable<DashboardPanelsEnum> selectedDashboardPanelView => _selectedDashboardPanelView;
        public IEventVariable<LibraryUiManager.LibraryViews> selectedMotionLibraryScreen => _selectedMotionLibraryScreen;
        public IEventVariable<LibraryUiManager.LibraryViews> selectedTeamLibraryScreen => _selectedTeamLibraryScreen;
        public IEventVariable<bool> isInPresentationMode => _isInPresentationMode;
        public IEventVariable<bool> isActorProfileEditActive => _isActorProfileEditActive;
        public IEventVariable<bool> isCalibrationInProgress => _isCalibrationInProgress;
        public IEventVariable<int> totalCurrentlyActiveProgressors => _totalCurrentlyActiveProgressors;
        public IEventVariable<bool> IsInClipIsolationMode => _isInClipIsolationMode;
        public IEventVariable<bool> IsRecording => _isRecording;

        /// <summary>
        /// The initial state is the dashboard canvas on the Home panel with context
        /// DashboardContext, which matches what GetUiContext gives for that combination.
        /// </summary>
        private readonly EventVariable<UiContext> _uiContext = new(UiContext.DashboardContext);
        private readonly EventVariable<MainStudioCanvas> _mainStudioCanvas = new(MainStudioCanvas.Dashboard);
        private readonly EventVariable<bool> _sceneInReadOnlyMode = new(false);
        private readonly EventVariable<DashboardPanelsEnum> _selectedDashboardPanelView = new(DashboardPanelsEnum.Home);
        private readonly EventVariable<LibraryUiManager.LibraryViews> _selectedMotionLibraryScreen = new(LibraryUiManager.LibraryViews.MotionLibraryDashboard);
        private readonly EventVariable<LibraryUiManager.LibraryViews> _selectedTeamLibraryScreen = new(LibraryUiManager.LibraryViews.SearchResults);
        private readonly EventVariable<bool> _isInPresentationMode = new(false);
        private readonly EventVariable<bool> _isActorProfileEditActive = new(false);
        private readonly EventVariable<bool> _isCalibrationInProgress = new(false);
        private readonly EventVariable<int> _totalCurrentlyActiveProgressors = new();
        private readonly EventVariable<bool> _isInClipIsolationMode = new(false);
        private readonly EventVariable<bool> _isRecording = new(false);

        /// <summary>
        /// Subscribes to its own canvas and dashboard panel variables and to its own tab click
        /// event. Dispose removes the same three handlers, so the two lists must stay in step.
        /// </summary>
        public UiContextManager()
        {
            mainStudioCanvas.onValueChanged += MainStudioCanvas_onValueChanged;
            selectedDashboardPanelView.onValueChanged += SelectedDashboardPanel_onValueChanged;
            onSceneTabClicked += StudioUIManager_onSceneTabClicked;
        }

        public void Dispose()
        {
            mainStudioCanvas.onValueChanged -= MainStudioCanvas_onValueChanged;
            selectedDashboardPanelView.onValueChanged -= SelectedDashboardPanel_onValueChanged;
            onSceneTabClicked -= StudioUIManager_onSceneTabClicked;
        }

        /// <summary>
        /// When the canvas changes, the new value is stored and the context recomputed. When the
        /// value is already current, RaiseEvent is called on it instead and the context is not
        /// recomputed.
        /// </summary>
        public void SetMainStudioCanvas(MainStudioCanvas value)
        {
            if (_mainStudioCanvas.Value != value)
            {
                _mainStudioCanvas.Value = value;
                UpdateUiContext();
            }
            else
                _mainStudioCanvas.RaiseEvent();
        }

        public void SetSceneReadOnlyMode(bool inReadOnlyMode)
        {
            _sceneInReadOnlyMode.Value = inReadOnlyMode;
        }

        /// <summary>
        /// Follows the same pattern as SetMainStudioCanvas for the dashboard panel. For example,
        /// picking Projects while on the dashboard canvas moves the context to
        /// DashboardProjectsContext.
        /// </summary>
        public void SetDashboardPanel(DashboardPanelsEnum panel)
        {
            if (_selectedDashboardPanelView.Value != panel)
            {
                _selectedDashboardPanelView.Value = panel;
                UpdateUiContext();
            }
            else
                _selectedDashboardPanelView.RaiseEvent();
        }

        public void SetMotionLibraryScreen(LibraryUiManager.LibraryViews libraryView)
        {
            if (_selectedMotionLibraryScreen.Value != libraryView)
            {
                _selectedMotionLibraryScreen.Value = libraryView;
                UpdateUiContext();
            }
            else
                _selectedMotionLibraryScreen.RaiseEvent();
        }
        
        /// <summary>
        /// Unlike the other screen setters, this one calls RaiseEvent whether or not the value
        /// changed.
        /// </summary>
        public void SetTeamLibraryScreen(LibraryUiManager.LibraryViews libraryView)
        {
            if (_selectedTeamLibraryScreen.Value != libraryView)
            {
                _selectedTeamLibraryScreen.Value = libraryView;
                UpdateUiContext();
            }
            _selectedTeamLibraryScreen.RaiseEvent();
        }

        /// <summary>
        /// Isolation mode only affects the context off the dashboard canvas, where it chooses
        /// between ClipViewContext and LiveViewContext.
        /// </summary>
        public void SetIsInClipIsolationMode(bool value)
        {
            _isInClipIsolationMode.Value = value;
            UpdateUiContext();
        }

        /// <summary>
        /// The recording, presentation, calibration and actor profile edit flags do not feed
        /// GetUiContext, so their setters do not recompute it.
        /// </summary>
        public void SetIsRecording(bool value)
        {
            _isRecording.Value = value;
        }
        
        public void SetIsInPresentationMode(bool value)
        {
            _isInPresentationMode.Value = value;
        }

        /// <summary>
        /// Presentation mode does not toggle while loading, calibrating or editing an actor
        /// profile, but does toggle during recording.
        /// </summary>
        public void TogglePresentationMode()
        {
            if (BlockActionInStates(allowWhileRecording: true))
            {
                return;
            }

            SetIsInPresentationMode(!isInPresentationMode.Value);
        }

        public void SetIsInCalibrationMode(bool value)
        {
            _isCalibrationInProgress.Value = value;
        }

        public void SetIsActorProfileEditActive(bool value)
        {
            _isActorProfileEditActive.Value = value;
        }

        /// <summary>
        /// Returns true at the first state that is active and not allowed by its flag, checking
        /// loading, recording, calibration and actor profile edit in that order. With all flags
        /// left false, any one of those states blocks. For example, with two loaders showing and
        /// allowWhileLoading false, it returns true without checking the rest.
        /// </summary>
        public bool BlockActionInStates(bool allowWhileLoading = false, 
                                        bool allowWhileRecording = false, 
                                        bool allowWhileCalibrating = false,
                                        bool allowWhileEditingActorProfile = false)
        {
            if (!allowWhileLoading && totalCurrentlyActiveProgressors.Value > 0)
            {
                return true;
            }
            
            if (!allowWhileRecording && IsRecording.Value)
            {
                return true;
            }

            if (!allowWhileCalibrating && isCalibrationInProgress.Value)
            {
                return true;
            }
            
            if (!allowWhileEditingActorProfile && isActorProfileEditActive.Value)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Calibration is refused while recording, in clip isolation mode, or while a calibration
        /// is already running. Loading and actor profile editing do not block it.
        /// </summary>
        public bool IsCalibrationAllowed()
        {
            return !IsRecording.Value && !IsInClipIsolationMode.Value && !isCalibrationInProgress.Value;
        }

        /// <summary>
        /// Adds a signed delta to the active loader count and clamps the total at zero, so an extra
        /// removal leaves 0 rather than a negative count. For example, a count of 1 plus -3 gives
        /// 0.
        /// </summary>
        public void UpdateNumberOfCurrentlyVisibleLoaders(int numberOfLoadersToAddOrRemove)
        {
            _totalCurrentlyActiveProgressors.Value =
                Mathf.Clamp(totalCurrentlyActiveProgressors.Value + numberOfLoadersToAddOrRemove, 0, int.MaxValue);
        }

        /// <summary>
        /// The event is sent with a null sender, so handlers get only the scene id.
        /// </summary>
        public void FireOnSceneTabClickedEvent(string clickedTabSceneId)
        {
            onSceneTabClicked?.Invoke(null, clickedTabSceneId);
        }

        private void MainStudioCanvas_onValueChanged(object sender, MainStudioCanvas e)
        {
            UpdateUiContext();
        }

        private void SelectedDashboardPanel_onValueChanged(object sender, DashboardPanelsEnum e)
        {
            UpdateUiContext();
        }

        private void StudioUIManager_onSceneTabClicked(object sender, string e)
        {
            UpdateUiContext();
        }

        /// <summary>
        /// Writes the derived context on every call, even when it has not changed.
        /// </summary>
        public void UpdateUiContext()
        {
            this._uiContext.Value = GetUiContext();
        }

        /// <summary>
        /// On the dashboard canvas, the panel decides. For either library panel, a
        /// FullScreenPreview screen gives LibraryAssetPreviewContext and any other screen gives
        /// MotionLibraryContext. Any other panel, Home included, gives DashboardContext. On any
        /// other canvas, the result is ClipViewContext in isolation mode and LiveViewContext
        /// otherwise. For example, the Dashboard canvas with the TeamLibrary panel and team screen
        /// FullScreenPreview gives LibraryAssetPreviewContext.
        /// </summary>
        private UiContext GetUiContext()
        {
            if (mainStudioCanvas.Value == MainStudioCanvas.Dashboard)
            {
                return selectedDashboardPanelView.Value switch
                {
                    DashboardPanelsEnum.Projects => UiContext.DashboardProjectsContext,
                    DashboardPanelsEnum.SingleProject => UiContext.DashboardScenesContext,
                    DashboardPanelsEnum.MotionLibrary => selectedMotionLibraryScreen.Value is LibraryUiManager.LibraryViews.FullScreenPreview ? 
                        UiContext.LibraryAssetPreviewContext : UiContext.MotionLibraryContext,
                    DashboardPanelsEnum.TeamLibrary => selectedTeamLibraryScreen.Value is LibraryUiManager.LibraryViews.FullScreenPreview ? 
                        UiContext.LibraryAssetPreviewContext : UiContext.MotionLibraryContext,
                    _ => UiContext.DashboardContext
                };
            }
            
            if (IsInClipIsolationMode.Value)
                return UiContext.ClipViewContext;
                       
            return UiContext.LiveViewContext;
        }
    }
}
