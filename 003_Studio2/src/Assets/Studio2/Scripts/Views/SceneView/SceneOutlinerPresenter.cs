/*
 * Connects the scene outliner view to the ScenePresenter singleton, the login API, a player-pref
 * tab setting and several UI context flags. The constructor resolves the injected fields, gives
 * the view to each ScenePresenter handler and subscribes to their events. TeardownPresenter
 * removes those same subscriptions and resets the view. Event handlers recompute view state such
 * as export panel visibility, panel display and secondary highlights from the current flag values,
 * not from the event argument alone. User input methods forward requests to ScenePresenter or open
 * floating panels.
 */
using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Assets.Studio2.Scripts.UI.PresetsList;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel;
using Entities;
using Jalvorix.Smartsuit.Studio;
using JalvorixSession.models;
using StudioRuntimes;
using StudioRuntimes.Login;
using StudioRuntimes.Managers;
using StudioRuntimes.Presets;
using StudioRuntimes.Utilities;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class SceneOutlinerPresenter : ISceneOutlinerPresenter
    {
        #region Interface members

        /// <summary>
        /// Assigned once in the constructor. Every handler below writes to this view.
        /// </summary>
        public ISceneOutlinerView View { get; private set; }

        #endregion

        #region DI

        /// <summary>
        /// Marked for injection and not assigned anywhere else in this class. It is first used in
        /// the constructor after DependencySolver.Solve.
        /// </summary>
        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;

        [StudioInject(StudioInjectionKey.IPresetsManager)]
        private readonly IPresetsManager _presetsManager;

        #endregion

        #region Lifecycle

        public SceneOutlinerPresenter(ISceneOutlinerView view)
        {
            // Runs first because _loginAPI is dereferenced further down in this constructor.
            DependencySolver.Solve(this);
            
            View = view;

            // Each handler receives the same view instance, so their updates reach the outliner
            // this presenter drives.
            ScenePresenter.instance.ActorHandler.SetView(View);
            ScenePresenter.instance.ClipHandler.SetView(View);
            ScenePresenter.instance.ClipFolderHandler.SetView(View);
            ScenePresenter.instance.LiveInputHandler.SetView(View);
            ScenePresenter.instance.GenericEntityHandler.SetView(View);
            ScenePresenter.instance.CoilProHandler.SetView(View);
            ScenePresenter.instance.CharacterHandler.SetView(View);

            ScenePresenter.instance.onSceneLoaded += ScenePresenter_onSceneLoaded;
            ScenePresenter.instance.onUpdateClipLengthLimit += ScenePresenter_onUpdateClipLengthLimit;
            ScenePresenter.instance.onRelationshipsNeedUpdate += ScenePresenter_OnRelationshipsNeedUpdate;
            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
            ScenePresenter.instance.onItemFolderChanged += ScenePresenter_onItemFolderChanged;

            // Drops on the clip section go straight to ClipFolderHandler and do not pass through
            // this presenter.
            View.SetClipSectionDragAndDropReceiverCallback(ScenePresenter.instance.ClipFolderHandler.DragAndDropReceived);

            _loginAPI.onUserLoginSuccess += LoginAPI_onUserLoginSuccess;
            _loginAPI.onUserLogout += LoginAPI_onUserLogout;

            // A change to the selected right panel tab recomputes whether the export panel counts
            // as open.
            StudioRuntimeUnity.playerPrefs.sceneViewSelectedRightPanelTab.onValueChanged += SceneViewSelectedRightPanelTab_onValueChanged;
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged += IsInClipIsolationMode_onValueChanged;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged += IsCalibrationInProgress_onValueChanged;
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged += IsActorProfileEditActive_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged += IsInPresentationMode_onValueChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged += IsRecording_onValueChanged;
        }

        /// <summary>
        /// Mirrors the constructor's subscriptions. Event delegates on the singleton and the UI
        /// flags hold references to this presenter until they are removed here.
        /// </summary>
        public void TeardownPresenter()
        {
            _loginAPI.onUserLoginSuccess -= LoginAPI_onUserLoginSuccess;
            _loginAPI.onUserLogout -= LoginAPI_onUserLogout;

            ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
            ScenePresenter.instance.onUpdateClipLengthLimit -= ScenePresenter_onUpdateClipLengthLimit;
            ScenePresenter.instance.onRelationshipsNeedUpdate -= ScenePresenter_OnRelationshipsNeedUpdate;
            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
            ScenePresenter.instance.onItemFolderChanged -= ScenePresenter_onItemFolderChanged;

            View.UnloadAndReset();

            StudioRuntimeUnity.playerPrefs.sceneViewSelectedRightPanelTab.onValueChanged -= SceneViewSelectedRightPanelTab_onValueChanged;
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged -= IsInClipIsolationMode_onValueChanged;
            StudioUIManager.uiContextManager.isCalibrationInProgress.onValueChanged -= IsCalibrationInProgress_onValueChanged;
            StudioUIManager.uiContextManager.isActorProfileEditActive.onValueChanged -= IsActorProfileEditActive_onValueChanged;
            StudioUIManager.uiContextManager.isInPresentationMode.onValueChanged -= IsInPresentationMode_onValueChanged;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged -= IsRecording_onValueChanged;
        }

        #endregion

        #region UI state updates

        /// <summary>
        /// A null scene means the scene was unloaded, so the view is reset instead of filled.
        /// </summary>
        private void ScenePresenter_onSceneLoaded(object sender, IStudioScene scene)
        {
            if (scene != null)
            {
                SceneLoaded();
            }
            else
            {
                SceneUnloaded();
            }
        }

        private void SceneLoaded()
        {
            // Create permission comes from the user currently held by the login API.
            View.SetUserCanCreate(_loginAPI.user.canCreate);

            // Starts with no active clip. The onActiveClipChanged event sets one later.
            View.SetActiveClip(null);

            SetIsExportPanelOpen();

            View.UpdateOutlinerSections();
        }

        private void SceneUnloaded()
        {
            View.UnloadAndReset();
        }

        private void ScenePresenter_onUpdateClipLengthLimit(object sender, UpdateClipLengthLimitEventArgs e)
        {
            View.UpdateClipLengthLimitInfo(e);
        }

        /// <summary>
        /// Each logged-in user gets a role subscription so that create permission follows role
        /// changes. Logout removes the subscription from that same user.
        /// </summary>
        private void LoginAPI_onUserLoginSuccess(object sender, StudioUser e)
        {
            e.onRoleUpdated += User_onRoleUpdated;
        }

        private void LoginAPI_onUserLogout(object sender, StudioUser e)
        {
            e.onRoleUpdated -= User_onRoleUpdated;
        }

        private void User_onRoleUpdated(object sender, EventArgs e)
        {
            // The sender is cast to StudioUser, so canCreate reflects the user whose role changed.
            View.SetUserCanCreate((sender as StudioUser).canCreate);
        }

        /// <summary>
        /// The bool argument is ignored here and in the three handlers below. SetShowPanel re-reads
        /// all four flags, so the order of notifications does not matter.
        /// </summary>
        private void IsInPresentationMode_onValueChanged(object sender, bool e)
        {
            SetShowPanel();
        }

        private void IsActorProfileEditActive_onValueChanged(object sender, bool e)
        {
            SetShowPanel();
        }

        private void IsRecording_onValueChanged(object sender, bool e)
        {
            SetShowPanel();
        }

        private void IsCalibrationInProgress_onValueChanged(object sender, bool e)
        {
            SetShowPanel();
        }

        /// <summary>
        /// Clip isolation and the selected tab both feed SetIsExportPanelOpen, which reads the
        /// current value of each.
        /// </summary>
        private void IsInClipIsolationMode_onValueChanged(object sender, bool e)
        {
            SetIsExportPanelOpen();
        }

        private void SceneViewSelectedRightPanelTab_onValueChanged(object sender, SceneViewRightPanelTabsEnum e)
        {
            SetIsExportPanelOpen();
        }

        private void ScenePresenter_onSelectedSceneItemChanged(object sender, SelectedSceneItemChangedEventArgs e)
        {
            // There is no previous item on the first selection, so deselection is skipped then.
            // NewSelectedItem is passed on without a null check.
            if (e.PrevSelectedItem != null)
            {
                View.DeselectItem(e.PrevSelectedItem);
            }

            View.SelectItem(e.NewSelectedItem);
        }

        private void ScenePresenter_onItemFolderChanged(object sender, ItemFolderChangedEventArgs e)
        {
            View.ItemFolderChanged(e);
        }

        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs args)
        {
            View.SetActiveClip(args.ActiveUIClip);
        }

        private void ScenePresenter_OnRelationshipsNeedUpdate(object sender, EventArgs e)
        {
            RefreshSecondarySelection();
        }

        /// <summary>
        /// Clears all secondary highlights, then marks the selected item as Parent and each item it
        /// reports as Related. Example: an actor retargeted to a character with a paired suit gives
        /// the actor Parent and the character and suit Related. With no selection, the method stops
        /// after clearing.
        /// </summary>
        private void RefreshSecondarySelection()
        {
            View.SecondaryDeselectAll();

            ISceneOutlinerItem selectedSceneItem = ScenePresenter.instance.SelectedSceneItem;
            if (selectedSceneItem == null) return;

            View.SecondarySelectSceneOutlinerItem(selectedSceneItem, Relationship.Parent);
            foreach (ISceneOutlinerItem item in selectedSceneItem.GetSecondarySelections())
            {
                View.SecondarySelectSceneOutlinerItem(item, Relationship.Related);
            }
        }

        private void SetIsExportPanelOpen()
        {
            // Example: the Export tab with isolation off gives true. The Export tab with isolation
            // on gives false. Any other tab gives false.
            bool isExportPanelOpen = StudioRuntimeUnity.playerPrefs.sceneViewSelectedRightPanelTab.Value == SceneViewRightPanelTabsEnum.Export;
            bool isInClipIsolationMode = StudioUIManager.uiContextManager.IsInClipIsolationMode.Value;

            View.SetIsExportPanelOpen(isExportPanelOpen && !isInClipIsolationMode);
        }

        private void SetShowPanel()
        {
            // The panel shows only when all four flags are false. Example: recording set to true
            // hides it whatever the other three flags hold.
            bool showPanel = !StudioUIManager.uiContextManager.IsRecording.Value &&
                             !StudioUIManager.uiContextManager.isCalibrationInProgress.Value &&
                             !StudioUIManager.uiContextManager.isActorProfileEditActive.Value &&
                             !StudioUIManager.uiContextManager.isInPresentationMode.Value;
            View.SetShowPanel(showPanel);
        }

        #endregion

        #region User inputs

        public void ExportPanelVisibilityStateChanged(bool isExportPanelOpen)
        {
            // Passes the view's reported state straight back without consulting the tab preference
            // or clip isolation mode.
            View.SetIsExportPanelOpen(isExportPanelOpen);
        }

        public void RenameEntryRequest(RenameEntryArgs renameEntryArgs)
        {
            ScenePresenter.instance.RenameEntryRequest(renameEntryArgs);
        }

        public void SelectSceneOutlinerItem(ISceneOutlinerItem item)
        {
            ScenePresenter.instance.SelectSceneItem(item);
        }

        public void ExitClipView()
        {
            ScenePresenter.instance.DeselectActiveClip();
        }

        // Folders
        public async Task CreateFolder(string folderName)
        {
            // Awaited so the returned task completes only after the folder request has completed.
            await ScenePresenter.instance.RequestCreateFolder(folderName);
        }

        // Context menu
        public void RequestContextMenu(ISceneOutlinerItem sceneLeftPanelItem)
        {
            ScenePresenter.instance.RequestContextMenu(sceneLeftPanelItem);
        }

        public void DoubleClickEntry(ISceneOutlinerItem outlinerItem)
        {
            // Item types not listed here do nothing on double click.
            switch (outlinerItem.ItemType)
            {
                case SceneElementType.Actor:
                {
                    // In clip isolation mode an actor double click makes the camera follow the
                    // actor. Otherwise it opens the actor edit panel.
                    if (StudioUIManager.uiContextManager.IsInClipIsolationMode.Value)
                    {
                        ScenePresenter.instance.SetAndRequestCameraFollow(outlinerItem);
                    }

                    else
                    {
                        ScenePresenter.instance.RequestOpenActorEditPanel(outlinerItem);
                    }
                    break;
                }
                
                case SceneElementType.LiveInput:
                {
                    ScenePresenter.instance.SetAndRequestCameraFollow(outlinerItem);
                    break;
                }

                case SceneElementType.ClipSimple:
                {
                    // Items of type ClipSimple are expected to be UIClip instances. An already
                    // active clip is left as it is.
                    UIClip clip = outlinerItem as UIClip;
                    if (!clip.IsActiveClip) ScenePresenter.instance.SetActiveClip(clip);
                    break;
                }
            }
        }

        // Actor section
        public void RequestAddActor(FloatingPanelHookOnRequest hook)
        {
            // With custom actor presets, the presets list panel is set to actor presets and
            // control goes to the hook. Without them, the actor profile panel starts a new actor
            // directly.
            if (_presetsManager.HasCustomPresets(StudioPresetType.Actor))
            {
                PresetsListPanel presetsListPanel = FloatingPanel.Get<PresetsListPanel>(FloatingPanelIdentity.PRESETS_LIST_PANEL);
                presetsListPanel.SetType(StudioPresetType.Actor);
                hook.GrabControl();
            }
            else
            {
                ActorProfileFloatingPanel actorProfileFloatingPanel = FloatingPanel.Get<ActorProfileFloatingPanel>(FloatingPanelIdentity.ACTOR_PROFILE_PANEL);
                actorProfileFloatingPanel.AddNewActor();
            }
        }
        
        // Character section
        public void OpenImportCharacterPanel()
        {
            FloatingPanel.Open(FloatingPanelIdentity.IMPORT_CHARACTER_PANEL);
        }

        // Footer
        public void RequestSyncSceneAsync()
        {
            // The call is not awaited by this method.
            StudioRuntimeUnity.SyncActiveSceneAsync();
        }

        #endregion
    }
}
