/*
 * Summary panel for the project currently selected in the UI config. It listens to changes of that
 * selection from Awake to OnDestroy and re-notifies its views, which read the name through
 * ProjectName.
 */
using Assets.Studio2.Scripts.Models;
using Assets.Studio2.Scripts.Views.SceneView.UI;
using GarmeDor.models;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI.MessageBox;
using StudioRuntimes;
using StudioRuntimes.Managers;
using Studio2.Scripts.Utilities;
using GarmeDor.models.ValueObjects;
using StudioRuntimes.FileAPI.Team;
using Studio2.Scripts.DependencyInjection;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI
{
    public class ProjectSummaryPanel : SerializedPropertyBase
    {
        /// <summary>
        /// Read fresh on every access, so the properties always reflect the current selection.
        /// </summary>
        private RmpProject selectedProject => (RmpProject)StudioUIManager.config.selectedProject;

        protected override void Awake()
        {
            base.Awake();
            StudioUIManager.config.selectedProject.onValueChanged += SelectedProject_onValueChanged;
        }

        private void OnDestroy()
        {
            StudioUIManager.config.selectedProject.onValueChanged -= SelectedProject_onValueChanged;
        }

        private void SelectedProject_onValueChanged(object sender, RmpProject e)
        {
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Falls back to "N/A" when no project is selected.
        /// </summary>
        public string ProjectName => selectedProject != null ? selectedProject.name : "N/A";


        /// <summary>
        /// Gives an empty string whenever a project is selected, and "N/A" otherwise.
        /// </summary>
        public string ProjectDescription => selectedProject != null ? ""  : "N/A";

    }
}
