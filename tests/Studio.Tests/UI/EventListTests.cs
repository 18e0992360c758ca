/*
 * Tests the event-list property view end to end. Two markers are wrapped in a container and bound
 * to a list view. Two entries are added through the add panel, rows are moved and deleted through
 * the edit context menu, and the last change is undone through the active scene. Row templates and
 * floating-panel hook identities are wired so that the list view opens the add panel and each row
 * opens the edit menu.
 */
using System.Linq;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using Entities.ExposedDetails.DetailContainers;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.Views.DetailsView.UI.PropertyTypes;
using Studio2.Scripts.Views.DetailsView.UI.PropertyTypes.ContainerProperties.EventListItemManagement;
using Studio2.Scripts.Views.DetailsView.UI.StudioComponentPropertyEntry;
using Xunit;

namespace Studio.Tests.UI
{
    public class EventListTests : UiTestBase
    {
        /// <summary>
        /// Element type for the list; entries added through the panel keep the default Time of 0,
        /// which tells them apart from the two seeded markers.
        /// </summary>
        public class Marker { public float Time; }

        [Fact]
        public async Task Event_list_entries_are_added_from_the_type_list_moved_and_deleted_through_the_scene_and_a_move_past_the_top_is_ignored()
        {
            await OpenScene();
            var markers = new EventList<Marker> { new Marker { Time = 1 }, new Marker { Time = 2 } };
            var container = new ExposedEventListContainer("Markers", markers);
            // The add panel's selector manager needs a row template so that its selectable entries
            // exist; selecting one appends an item to the list.
            var add = View.Create<AddNewPropertyEventListPanel>(p => Scene.Set(p.GetComponentInChildren<InstantiatedEventListSelectorManager>(true), "prefabSource", Template<InstantiatedEventListSelectorEntry>()));
            var edit = View.Create<EditEntryContextMenu>();
            var list = View.Create<ContainerComponentPropertyTypeViewEntry>(c =>
            {
                // Each row template carries a hook with the edit-item identity, so
                // OpenEditContextMenu on a row reaches the edit menu created above.
                Scene.Set(c.eventListComponentPropertiesItemsManager, "prefabSource", Template<StudioComponentPropertyEntry>(r =>
                    Scene.Set(r, "floatingPanelHookOnRequest", Child<FloatingPanelHookOnRequest>(r, h => h.identity = FloatingPanelIdentity.EDIT_COMPONENT_EVENTLIST_ITEM_VIEW))));
                c.GetComponentInChildren<FloatingPanelHookOnRequest>(true).identity = FloatingPanelIdentity.ADD_COMPONENT_EVENTLIST_ITEM_VIEW;
            });
            // The view reads entries from the container, and edits go through the active scene,
            // which is what lets Undo revert them at the end.
            list.InitializeDataSource(container);
            list.UpdateActiveScene(ActiveScene);
            // Finds the row showing the entry at index i; Single fails if stale and fresh rows for
            // the same index coexist.
            StudioComponentPropertyEntry Row(int i)
            {
                UnityEngine.PlayerLoop.Tick(); // rows of the last change are gone at the frame's end
                return list.GetComponentsInChildren<StudioComponentPropertyEntry>().Single(r => r.value.index == i);
            }
            Assert.Equal(("Markers", true), (list.ContainerName, list.HasAddIcon));

            // Each pass opens the panel, ticks one frame so that the selector entry exists, and
            // selects it.
            for (int i = 0; i < 2; i++)
            {
                list.OpenAddNewItemPanel();
                UnityEngine.PlayerLoop.Tick();
                add.GetComponentInChildren<InstantiatedEventListSelectorEntry>().RequestSelect();
            }
            // The list is now Times [1, 2, 0, 0], and the panel closes after a pick.
            Assert.Equal(4, markers.Count);
            Assert.False(add.IsVisible);

            Row(0).OpenEditContextMenu();
            // Moving row 0 to the bottom gives [2, 0, 0, 1].
            edit.MoveEntry(EditContainerEntryOptions.MoveToBottom);
            Assert.Equal(1, markers[3].Time);
            Row(0).OpenEditContextMenu();
            // Row 0 is already at the top, so moving it up leaves [2, 0, 0, 1].
            edit.MoveEntry(EditContainerEntryOptions.MoveUp);
            Assert.Equal(2, markers[0].Time);
            Row(0).OpenEditContextMenu();
            // Deleting row 0 leaves [0, 0, 1].
            edit.MoveEntry(EditContainerEntryOptions.Delete);
            Assert.Equal(new[] { 0f, 0f, 1f }, markers.Select(m => m.Time));

            // Undo reverts only the delete, so Time 2 is back at index 0.
            ActiveScene.Undo();
            Assert.Equal(2, markers[0].Time);
        }
    }
}
