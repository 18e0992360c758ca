using System;
using Assets.Studio2.Scripts.Managers.Dummy;
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;
using Serilog;
using Studio.Tests.Support;
using StudioRuntimes.Utilities;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class OutlinerRenameTests : UnityScene
    {
        [Fact]
        public void Renaming_a_folder_from_its_menu_asks_for_the_typed_name_and_ignores_a_blank_one()
        {
            Create<StudioIconManager>(m => Set(m, "_config", new StudioIconManager.StudioIconManagerConfig { SceneEntryTypes = { [SceneElementType.ClipFolder] = null } }));
            var folder = new StudioFolder(new RmpAsset { name = "Takes", asset_id = AssetId.FromGuid(Guid.NewGuid()) });
            UIClipFolder item = new ClipFolderHandler(new StudioMixPanelTrackingManagerDummy(), Log.Logger).CreateSceneItem(folder);
            var entry = Create<SceneOutlinerClipFolderEntry>();
            entry.InitializeData(item);
            RenameEntryArgs asked = null;
            entry.onRenameRequested += (_, args) => asked = args;

            item.RaiseOnStartRenameRequested();
            Assert.True(entry.IsBeingRenamed);
            entry.RequestRename("  ");
            Assert.Null(asked);
            Assert.False(entry.IsBeingRenamed);

            entry.StartRename();
            entry.RequestRename("Day 2");
            Assert.Equal("Day 2", asked.NewName);
            Assert.Same(item, asked.Entry);
        }
    }
}
