/*
 * Builds the outliner menu for a clip folder: a rename item, then delete options that depend on
 * whether the folder has contents. A populated folder offers deleting only the folder or the
 * folder together with its contents. An empty folder gets a single delete item, which is enabled
 * only when the scene helper allows deletion.
 */
using System.Collections.Generic;
using Studio2.Scripts.Models.Sources.ContextMenu;
using StudioRuntimes;
using StudioRuntimes.Utilities;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;

public class FolderContextMenuBuilder : ContextMenuBuilderBase
{
    /// <summary>
    /// Cast to UIClipFolder on rename; with another row type the rename click dereferences null.
    /// </summary>
    private readonly ISceneOutlinerItem _uiClipFolder;
    private readonly StudioFolder _clipFolder;

    public FolderContextMenuBuilder(ISceneOutlinerItem uiClipFolder, StudioFolder clipFolder, IStudioScene activeScene) : base(activeScene)
    {
        _uiClipFolder = uiClipFolder;
        _clipFolder = clipFolder;
    }

    public override List<IContextMenuItem> GetContextMenuItems()
    {
        var contextMenuItems = new List<IContextMenuItem>
        {
            new ContextMenuItem("Rename folder", () =>
            {
                (_uiClipFolder as UIClipFolder)!.RaiseOnStartRenameRequested();
            })
        };

        // IsPopulated decides between two delete items and one.
        if (_clipFolder.IsPopulated())
        {
            contextMenuItems.Add(new ContextMenuItem("Delete folder only", () =>
            {
                ScenePresenter.instance.RequestRemoveFolder(_clipFolder, deleteContents: false);
            }));
            // In the populated case the delete shortcut maps to deleting the contents too, and
            // neither delete item checks CanBeDeleted.
            contextMenuItems.Add(new ContextMenuItem("Delete folder and content",
                                                     () =>
                                                     {
                                                         ScenePresenter.instance.RequestRemoveFolder(_clipFolder, deleteContents: true);
                                                     }, shortcutKeyName: "delete"));
        }
        else
        {
            // The empty-folder case passes deleteContents false, since there is nothing inside to
            // delete.
            contextMenuItems.Add(new ContextMenuItem("Delete folder",
                                                     () =>
                                                     {
                                                         ScenePresenter.instance.RequestRemoveFolder(_clipFolder, deleteContents: false);
                                                     },
                                                     StudioSceneHelper.CanBeDeleted(_uiClipFolder.ItemType, ActiveScene),
                                                     shortcutKeyName: "delete"));
        }

        return contextMenuItems;
    }
}
