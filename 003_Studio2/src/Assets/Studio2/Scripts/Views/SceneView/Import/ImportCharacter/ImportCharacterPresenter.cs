using System;
using GarmeDor.models.assets;
using SFB;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;

namespace Assets.Studio2.Scripts.Views.SceneView.Import.ImportCharacter
{
    /// <summary>Imports the FBX file the user picks into the active scene as a character, with the saved importer
    /// options; the view shows the import running or why it failed, and closes once it is done.</summary>
    public class ImportCharacterPresenter : IImportCharacterPresenter
    {
        private readonly Serilog.ILogger _logger = Serilog.Log.ForContext<ImportCharacterPresenter>();
        private bool _isImporting;
        private bool _isDisposed;

        public IImportCharacterView View { get; }

        public ImportCharacterPresenter(IImportCharacterView view)
        {
            View = view;
        }

        public async void RequestImportFile()
        {
            // Only the first path is used, since multiselect is off. A cancelled dialog returns no
            // paths and leaves the state unchanged.
            string[] paths = StandaloneFileBrowser.OpenFilePanel("Import character", "", "fbx", false);
            if (paths.Length == 0)
                return;

            _isImporting = true;
            View.SetImportState(ImportState.Importing);
            string failure;
            try
            {
                // Returning false means the character was added but not saved online. That result
                // and an exception are the only two failure cases.
                failure = await StudioRuntimeUnity.sceneManager.GetActiveStudioScene()
                    .ImportFBXFile(paths[0], StudioRuntimeUnity.playerPrefs.fbxImporterOptions, RmpAssetType.Character)
                    ? null : "The character was added but could not be saved to the scene online.";
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to import the character {Path}", paths[0]);
                failure = e.Message;
            }
            // Cleared before the disposed check so that TryClosingWindow can close again even
            // after a failure.
            _isImporting = false;

            // The view may have been destroyed during the await.
            if (_isDisposed)
                return;
            if (failure == null)
                View.CloseImportCharacterPanel();
            else
                View.SetImportState(ImportState.Failed, failure);
        }

        public void TryClosingWindow()
        {
            if (!_isImporting)
                View.CloseImportCharacterPanel();
        }

        /// <summary>The view is gone: an import still running no longer reports to it.</summary>
        public void Dispose() => _isDisposed = true;
    }
}
