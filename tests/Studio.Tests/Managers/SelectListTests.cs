/*
 * Drives the enum picker panel. Its list builds one row per entry of an EventList and follows
 * later adds and removes. Picking a row raises onEnumSelected, marks that row selected and hides
 * the panel.
 */
using System;
using System.Linq;
using Entities.Abstractions.Generics;
using Studio2.Scripts.Models.DataClasses;
using Studio2.Scripts.Views.EnumSelectorView;
using Studio2.Scripts.Views.EnumSelectorView.UI;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Managers
{
    public class SelectListTests : ManagersScene
    {
        [Fact]
        public void The_enum_picker_lists_its_data_as_rows_following_changes_and_picking_a_row_reports_it_and_closes()
        {
            Managers();
            // The popup manager's row template is set inside the Create callback, so it is in
            // place before the panel is used.
            var panel = Create<EnumSelectorPanel>(p => Set(Get(p, "enumSelectorPopUpManager"), "prefabSource", Row<EnumSelectorEntry>()));
            var list = (EnumSelectorPopUpManager)Get(panel, "enumSelectorPopUpManager");
            var views = new EventList<Enum> { FixedCameraViews.Front, FixedCameraViews.Back };
            panel.SetData(views);
            // Top is added after SetData, so a third row proves the list follows the collection
            // rather than copying it once.
            views.Add(FixedCameraViews.Top);
            // Passing true includes inactive rows.
            EnumSelectorEntry[] Rows() => list.GetComponentsInChildren<EnumSelectorEntry>(true);
            Assert.Equal(new[] { "Front", "Back", "Top" }, Rows().Select(r => r.Name));
            Enum picked = null;
            panel.onEnumSelected += (_, e) => picked = e;
            panel.OpenFloatingPanel();

            Rows()[1].RequestSelect();
            Assert.Equal(FixedCameraViews.Back, picked);
            Assert.True(Rows()[1].isSelected && !Rows()[0].isSelected);
            Assert.False(panel.IsVisible);

            panel.OpenFloatingPanel();
            views.Remove(FixedCameraViews.Back); // the selected row goes: nothing is picked
            // The tick lets the removal reach the rows. Because the removed row was the selected
            // one and nothing new is picked, the panel stays open.
            PlayerLoop.Tick();
            Assert.Equal(new[] { "Front", "Top" }, Rows().Select(r => r.Name));
            Assert.True(panel.IsVisible);
        }
    }
}
