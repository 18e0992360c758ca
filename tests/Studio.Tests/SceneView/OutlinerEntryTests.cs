/*
 * Tests a single clip folder outliner entry built on its own. FolderEntry sets up the icon manager
 * and wraps a new folder asset in a UIClipFolder through ClipFolderHandler with a dummy tracking
 * manager. It then initialises a fresh entry with that item. The tests cover renaming from the
 * menu, including a blank name, and show that a click selects the row while a click on an already
 * selected row starts renaming.
 */
using System;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;
using Serilog;
using Studio.Tests.Support;
using Studio2.Scripts.UI.MouseBehaviours;
using UnityEngine;
using StudioRuntimes.Utilities;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class OutlinerEntryTests : UnityScene
    {
        [Fact]
        public void Renaming_a_folder_from_its_menu_asks_for_the_typed_name_and_ignores_a_blank_one()
        {
            var (entry, item) = FolderEntry();
            RenameEntryArgs asked = null;
            // This records the last rename request and stays null while none is raised.
            entry.onRenameRequested += (_, args) => asked = args;

            item.RaiseOnStartRenameRequested();
            Assert.True(entry.IsBeingRenamed);
            // A whitespace-only name ends rename mode without raising a request.
            entry.RequestRename("  ");
            Assert.Null(asked);
            Assert.False(entry.IsBeingRenamed);

            // Rename mode is started again directly, since the blank attempt has ended it.
            entry.StartRename();
            entry.RequestRename("Day 2");
            Assert.Equal("Day 2", asked.NewName);
            Assert.Same(item, asked.Entry);
        }

        [Fact]
        public void Clicking_a_row_selects_it_and_clicking_it_again_once_selected_starts_renaming()
        {
            var (entry, item) = FolderEntry();
            object selected = null;
            entry.onSelectEntryValue += (_, value) => selected = value;

            Click(Doubles(entry));
            Assert.Same(item, selected);
            Assert.False(entry.IsBeingRenamed);

            // The row is marked selected and frames run before and after the next click. That
            // click then starts renaming rather than only selecting.
            entry.SetSelected(true);
            PlayerLoop.RunFrames(60);
            Click(Doubles(entry));
            PlayerLoop.RunFrames(60);
            Assert.True(entry.IsBeingRenamed);
        }

        static DoubleClickUIBehaviour Doubles(SceneOutlinerEntry entry) => entry.GetComponentInChildren<DoubleClickUIBehaviour>();

        (SceneOutlinerClipFolderEntry, UIClipFolder) FolderEntry()
        {
            Create<StudioIconManager>(m => Set(m, "_config", new StudioIconManager.StudioIconManagerConfig { SceneEntryTypes = { [SceneElementType.ClipFolder] = null } }));
            // Each call makes a new folder named Takes with a fresh GUID asset id, so tests do not
            // share an item.
            var folder = new StudioFolder(new RmpAsset { name = "Takes", asset_id = AssetId.FromGuid(Guid.NewGuid()) });
            UIClipFolder item = new ClipFolderHandler(new StudioMixPanelTrackingManagerDummy(), Log.Logger).CreateSceneItem(folder);
            var entry = Create<SceneOutlinerClipFolderEntry>();
            entry.InitializeData(item);
            return (entry, item);
        }
    }
}
