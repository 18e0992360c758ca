/*
 * Checks the scene outliner's handling of clip folders. It builds an outliner entry for a folder,
 * renames the folder through its asset data and expects the entry's name to follow. It also
 * expects the handler to return the same entry when looked up by folder id. Once the folder
 * contains another folder, its context menu must offer deleting the folder together with its
 * content.
 */
using System;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;
using Serilog;
using Studio.Tests.Support;
using Assets.Studio2.Scripts.Managers.Dummy;
using StudioRuntimes.Utilities;
using Xunit;

namespace Studio.Tests.Knot
{
    /// <summary>The scene outliner's clip folders: the entry follows the folder's name, and its menu offers what the folder allows.</summary>
    public class ClipFolderOutlinerTests : UnityScene
    {
        [Fact]
        public void RenamedFolderRenamesItsOutlinerEntryAndPopulatedFolderOffersDeletingItsContent()
        {
            // An icon manager is created first, with a config that maps the ClipFolder type to a
            // null icon, before any outliner entry is built.
            Create<StudioIconManager>(m => Set(m, "_config", new StudioIconManager.StudioIconManagerConfig { SceneEntryTypes = { [SceneElementType.ClipFolder] = null } }));
            var asset = new RmpAsset { name = "Takes", asset_id = AssetId.FromGuid(Guid.NewGuid()) };
            var folder = new StudioFolder(asset);
            var handler = new ClipFolderHandler(new StudioMixPanelTrackingManagerDummy(), Log.Logger);

            UIClipFolder entry = handler.CreateSceneItem(folder);
            // The asset id stays the same and only the name changes. The entry is expected to show
            // the new name without any further call to the handler.
            folder.UpdateFolder(new RmpAsset { name = "Day 2", asset_id = asset.asset_id });

            Assert.Equal("Day 2", entry.Name);
            Assert.Same(entry, handler.GetSceneItem(folder.folderId));
            Assert.Equal(SceneElementType.ClipFolder, entry.ItemType);

            // Adding a nested folder makes this folder non-empty, which is the condition under
            // which the menu item below is checked.
            folder.AddElementToFolder(new StudioFolder(new RmpAsset { name = "Inner", asset_id = AssetId.FromGuid(Guid.NewGuid()) }));
            var menu = new FolderContextMenuBuilder(entry, folder, null).GetContextMenuItems();
            Assert.Contains(menu, item => item.Title == "Delete folder and content");
        }
    }
}
