/*
 * Floating panel view that hands its work to a presenter. Awake builds the presenter around this
 * view and wires the import button to its file request, OnDestroy disposes the presenter, and
 * close requests go to the presenter instead of closing the panel directly. SetImportState and
 * CloseImportCharacterPanel are the calls the view exposes for updating itself.
 */
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.Import.ImportCharacter
{
    /// <summary>
    /// Import progress states; their names are shown to the user as text, so renaming a member
    /// changes what the user reads.
    /// </summary>
    public enum ImportState
    {
        Default = 0,
        Importing = 1,
        Failed = 2,
    }

    /// <summary>The panel the outliner's "+" on Characters opens: its button imports an FBX file into the scene as a
    /// character, and it shows how the import goes. It does not close while an import runs.</summary>
    public class ImportCharacterPanel : FloatingPanel, IImportCharacterView
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.IMPORT_CHARACTER_PANEL;

        [SerializeField] private Button _importButton;
        [SerializeField] private TMP_Text _stateText;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        public IImportCharacterPresenter Presenter { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Presenter = new ImportCharacterPresenter(this);
            // The listener binds to this presenter instance, so the presenter has to be created
            // first.
            _importButton.onClick.AddListener(Presenter.RequestImportFile);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Presenter.Dispose();
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.IMPORT_CHARACTER_PANEL_OPENED);
            // Each open starts from Default with no message, which clears any earlier Failed text.
            SetImportState(ImportState.Default);
        }

        public override void TryClosingFloatingPanel() => Presenter.TryClosingWindow();

        public void SetImportState(ImportState state, string message = null)
        {
            // Only Importing disables the button. With no message the text is just the state name,
            // such as Failed; with a message it becomes the state name, a colon and then the
            // message.
            _importButton.interactable = state != ImportState.Importing;
            _stateText.text = message == null ? state.ToString() : $"{state}: {message}";
        }

        public void CloseImportCharacterPanel() => CloseFloatingPanel();
    }
}
