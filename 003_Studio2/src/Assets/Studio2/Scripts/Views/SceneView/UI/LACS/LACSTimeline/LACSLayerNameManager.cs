/*
 * Creates and tracks name entries, hooking each entry's reset and upgrade events when it is
 * created and unhooking them before it is destroyed. Those events are re-raised with the entry's
 * layer, so listeners receive a UILayer rather than the entry. The manager also holds the active
 * scene and pushes one locomotion state to every entry.
 */
using Assets.Studio2.Scripts;
using Studio2.Scripts.Models;
using StudioRuntimes;
using System;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class LACSLayerNameManager : EntryGenericInstancer<LACSLayerNameEntry>
    {
        public event EventHandler<UILayer> onLocomotionResetRequested;
        public event EventHandler<UILayer> onLocomotionUpgradeRequested;
        private IStudioScene activeScene;

        #region Instantiation Events
        protected override void OnEntryToBeCreated(LACSLayerNameEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onLocomotionResetRequested += Entry_onLocomotionResetRequested;
            entry.onLocomotionUpgradeRequested += Entry_onLocomotionUpgradeRequested;
        }
        protected override void OnEntryToBeDestroyed(LACSLayerNameEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onLocomotionUpgradeRequested -= Entry_onLocomotionUpgradeRequested;
            entry.onLocomotionResetRequested -= Entry_onLocomotionResetRequested;
        }
        #endregion

        public void UpdateActiveScene(IStudioScene activeScene)
        {
            this.activeScene = activeScene;
        }

        #region Callbacks To Layer Validator
        /// <summary>
        /// Entries raise these events with themselves as sender, so the cast yields the entry whose
        /// layer is passed on.
        /// </summary>
        private void Entry_onLocomotionResetRequested(object sender, EventArgs e)
        {
            onLocomotionResetRequested?.Invoke(this, (sender as LACSLayerNameEntry).value);
        }
        private void Entry_onLocomotionUpgradeRequested(object sender, EventArgs e)
        {
            onLocomotionUpgradeRequested?.Invoke(this, (sender as LACSLayerNameEntry).value);
        }
        #endregion

        /// <summary>
        /// Applies the same state to every current entry.
        /// </summary>
        public void UpdateLocomotionState(bool locomotionState)
        {
            foreach (var entry in entries)
            {
                entry.UpdateLocomotionState(locomotionState);
            }
        }
    }
}
