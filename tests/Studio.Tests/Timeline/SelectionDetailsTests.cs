using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails;
using GarmeDor.models.assets;
using Studio.Tests.Support;
using Assets.Studio2.Scripts.UIComponents.Elements;
using TMPro;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Timeline
{
    public class SelectionDetailsTests : SceneTestBase
    {
        Vector3InputField VectorField(out TMP_InputField y)
        {
            var fields = new SerializedDictionary<Vector3Values, TMP_InputField>();
            foreach (var axis in new[] { Vector3Values.X, Vector3Values.Y, Vector3Values.Z }) fields[axis] = View.Create<TMP_InputField>();
            y = fields[Vector3Values.Y];
            var field = View.Create<Vector3InputField>(f => Scene.Set(f, "_inputFields", fields));
            y.onEndEdit.AddListener(field.ApplyYValue);
            return field;
        }

        [Fact]
        public async Task Selecting_an_actor_shows_its_transform_section_and_a_typed_position_moves_it()
        {
            await OpenScene();
            var position = VectorField(out var y);
            var transformView = View.Create<SceneObjectTransformView>(v => Scene.Set(v, "_positionInputField", position));
            var section = View.Create<SceneSelectionDetailsPanelSection>(s => Scene.Set(s, "_sectionContent", transformView));
            var panel = View.Create<SceneSelectionDetailsPanel>(p => Scene.Set(p, "_sections", new System.Collections.Generic.List<SceneSelectionDetailsPanelSection> { section }));
            Assert.Equal("No scene element selected", panel.EmptyStateText);
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);

            Presenter.SelectSceneItem(actor);
            Assert.Equal(actor.name, panel.SelectedObjectName);
            Assert.True(section.IsSectionVisible && transformView.ShowPositionInput);
            Scene.Click(y);
            Input.TypeText("1.5\n");
            await Task.Delay(20);
            PlayerLoop.RunFrames(2);

            Assert.Equal(1.5f, actor.transform.localPosition.Y);
            Assert.Equal("1.5", position.YValueText);
            panel.CollapseAllSections();
            Assert.True(panel.AreAllSectionsCollapsed);
            Assert.False(StudioRuntimeUnity.playerPrefs.GetCollapsibleSectionState(transformView.CollapsibleSection, true));
        }
    }
}
