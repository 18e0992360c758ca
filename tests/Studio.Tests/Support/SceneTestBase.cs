using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView;
using Studio.Tests.Dashboard;
using StudioRuntimes;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Support
{
    /// <summary>The Studio canvas as its scene holds it: a signed-in runtime (DashboardTestBase), the entity visualizer and the
    /// scene presenter, with a new scene of a new project opened through the runtime.</summary>
    [Collection("Unity")]
    public abstract class SceneTestBase : DashboardTestBase, System.IDisposable
    {
        protected ScenePresenter Presenter;
        protected IStudioScene ActiveScene;

        /// <summary>The generic dropdown panel as the Studio canvas holds it: a scrolled list of selection entries.</summary>
        protected GenericDropdownPanel DropdownPanel() => View.Create<GenericDropdownPanel>(p =>
        {
            p.gameObject.AddComponent<LayoutElement>();
            p.gameObject.AddComponent<ScrollRect>();
            var entries = p.GetComponentInChildren<GenericDropdownManager>(true);
            entries.gameObject.AddComponent<VerticalLayoutGroup>();
            // The dropdown's entry prefab is a live entry placed beside the list, not inside it.
            Scene.Set(entries, "prefabSource", View.Create<DropdownSelectionEntry>(e => e.transform.SetParent(entries.transform.parent)).gameObject);
        });

        /// <param name="beforeOpen">Builds what the scene holds before a scene opens (views listening for it).</param>
        protected async Task OpenScene(System.Action beforeOpen = null)
        {
            // Set before Boot so the runtime's async work runs on the test's thread from the
            // start.
            AsyncThread.ForceRunOnSameThreadForDebugging = true; // the test's thread is Unity's main thread, whichever test started the runtime first
            await Boot();
            // Needs the booted runtime's downloader and info manager, so it follows Boot.
            StudioUIManager.Initialize(Runtime.sceneAssetDownloader, Runtime.InfoManager);
            View.Create<Studio2.Scripts.UI.MessageBox.ErrorPopupPanel>();
            View.Create<Assets.Studio2.Scripts.UI.DragAndDrop.DragAndDropManager>();
            View.Create<EntityVisualizer>(v => Scene.Set(v, "outlineLayers", new SerializedDictionary<string, string>
                { ["FULLBODY"] = "OutlineFull", ["HANDS"] = "OutlineHandsOnly", ["FACE"] = "OutlineFace", ["HANDSFACE"] = "OutlineHandsFace" }));
            // The presenter is created before the views that follow it and before any scene opens,
            // so it hears the open.
            Presenter = View.Create<ScenePresenter>();
            BeforeSceneOpens();
            beforeOpen?.Invoke();
            var project = await Runtime.dashboardAPI.CreateProject(Runtime.teamAPI.selectedTeamId, "P");
            var scene = await Runtime.dashboardAPI.CreateScene(Runtime.teamAPI.selectedTeamId, project.project_id, "S");
            ActiveScene = await Runtime.OpenScene(scene.team_id, project.project_id, scene.scene_id, null, true, true);
            // One frame so views listening for the open finish updating before the test reads
            // them.
            UnityEngine.PlayerLoop.Tick();
        }

        /// <summary>Views that follow the presenter (built after it, as the scene's execution order has them) go here.</summary>
        protected virtual void BeforeSceneOpens() { }

        public override void Dispose()
        {
            // The scene is unloaded before the base disposes; the same-thread flag and UI manager
            // are then reset so the next test in this process starts with them cleared.
            if (ActiveScene != null) Runtime.UnloadScene(ActiveScene.sceneId);
            base.Dispose();
            AsyncThread.ForceRunOnSameThreadForDebugging = false;
            StudioUIManager.Initialize(null, null);
        }
    }
}
