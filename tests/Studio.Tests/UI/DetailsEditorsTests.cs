/*
 * Tests three detail-editor rows, each built alone with hand-wired children. The vector editor
 * starts at (1, 2, 3), and typing 7.5 into Y reports (1, 7.5, 3). The progress row binds its title
 * and follows a task's reported progress. The method row runs an exposed component method through
 * a StudioScene, and Execute throws for a wrapped static Calibrate method.
 */
using System.Linq;
using Entities;
using Entities.Components.LiveInput;
using Entities.ExposedDetails.Methods;
using Entities.Persistence;
using GarmeDor.models;
using Serilog;
using Studio.Tests.Support;
using Studio2.Scripts.Models.Sources;
using Studio2.Scripts.Views.DetailsView.UI;
using Studio2.Scripts.UI;
using Studio2.Scripts.Views.DetailsView.UI.PropertyTypes;
using Studio2.Scripts.Views.ProgressorView.UI;
using StudioRuntimes;
using StudioRuntimes.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.UI
{
    public class DetailsEditorsTests : UnityScene
    {
        [Fact]
        public void Typing_a_coordinate_into_the_vector_editor_reports_the_new_vector()
        {
            var editor = Create<Vector3ComponentPropertyTypeViewEntry>();
            editor.Initialize(new System.Numerics.Vector3(1, 2, 3), false);
            var y = new GameObject("y", typeof(RectTransform)).AddComponent<TMP_InputField>();
            y.transform.SetParent(editor.transform);
            // The Y field is wired by hand to the editor's SetY, so ending an edit passes the
            // typed text to the editor.
            y.onEndEdit.AddListener(editor.SetY);
            object reported = null;
            editor.onPropertyValueChanged += (_, v) => reported = v;

            Click(y);
            Input.TypeText("7.5\n");
            PlayerLoop.RunFrames(2);

            Assert.Equal(new System.Numerics.Vector3(1, 7.5f, 3), reported);
            Assert.Equal("7.5", editor.Y);
        }

        [Fact]
        public void Progress_row_shows_the_task_title_and_follows_its_progress()
        {
            var row = Create<ProgressEntry>();
            var label = new GameObject("title");
            // The title label stays inactive until the row has its task, and is then switched on.
            label.SetActive(false);
            label.transform.SetParent(row.transform);
            var text = label.AddComponent<UIPropertyBehaviour>();
            text.path = nameof(ProgressEntry.Title);
            text.propertyType = PropertyType.String;
            var shown = "";
            text.OnReadValueAsString.AddListener(s => shown = s);
            var task = new StudioRuntimeTask("Creating scene", StudioRuntimeTaskId.CREATE_SCENE);
            int refreshes = 0;
            row.onValueChanged += (_, _) => refreshes++;

            row.InitializeData(task);
            label.SetActive(true);
            // Reporting 1.5 leaves Progress at 1, so values above the range are capped. The row
            // raises onValueChanged exactly once here.
            task.Report(1.5f);
            PlayerLoop.Tick(); // the refresh runs on the main thread

            Assert.Equal("Creating scene", shown);
            Assert.Equal(1f, row.Progress);
            Assert.Equal(1, refreshes);
        }

        [Fact]
        public void Clicking_a_component_method_runs_it_through_the_scene_but_calibrate_is_refused()
        {
            var world = new World();
            var coil = new Entity("Coil").AddComponent<CoilProComponent>();
            world.Add(coil.entity);
            var scene = new StudioScene(Log.Logger, null, new RmpScene { name = "Scene" }, world, null);
            // One sample is added so that emptying the list can be observed.
            coil.AddResidualSample(System.Numerics.Vector3.Zero, 1f);
            // The coil's first exposed method is expected to clear its residual samples. It runs
            // through the scene, which records one scene command.
            var method = new ComponentMethod(ExposedMethodFactory.GetMethods(coil).First());
            method.UpdateActiveScene(scene);
            var row = Create<EntityComponentMethodEntry>();
            row.InitializeData(method);
            var button = row.gameObject.AddComponent<Button>();
            button.onClick.AddListener(row.Execute);

            Click(button);

            Assert.Empty(coil.ResidualSamples);
            Assert.Single(scene.SceneCommands);
            var calibrate = Create<EntityComponentMethodEntry>();
            // The test class's own empty static Calibrate method is wrapped for the coil, and
            // executing it throws NotSupportedException.
            calibrate.InitializeData(new ComponentMethod(new ExposedMethodContainer<CoilProComponent>(coil, typeof(DetailsEditorsTests).GetMethod(nameof(Calibrate)))));
            Assert.Throws<System.NotSupportedException>(calibrate.Execute);
        }

        public static void Calibrate() { }
    }
}
