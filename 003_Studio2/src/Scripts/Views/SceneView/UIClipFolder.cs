/*
 * Represents a folder in the clip outliner that holds clips and nested folders in one observable
 * list. Adding or removing a child changes the list and then raises the folder's update
 * notification, which also refreshes the icon and info text derived from the item count. A drop on
 * the folder is passed, together with this folder, to the callback supplied at construction.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using Entities.Animation;
using StudioRuntimes;
using StudioRuntimes.Utilities;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public class UIClipFolder : BaseSceneOutlinerItem, ISceneOutlinerFolder, IHasMetadata
    {
        /// <summary>
        /// The bool is the lookup key, so any item, clip or subfolder, selects the non-empty icon.
        /// </summary>
        public override Sprite Icon => StudioIconManager.Config.folderIcons[HasClipsInFolder];
        // We use ISceneOutlinerItem here so we can group both Clips and Folders in this list
        public EventList<ISceneOutlinerItem> FolderItems { get; }
        public System.Func<DragAndDropOperationEventArgs, UIClipFolder, Task> DragAndDropReceivedCallback { get; }
        public bool HasClipsInFolder => FolderItems.Count > 0;

        public bool ShouldBeInRenameStateOnCreation { get; private set; }
        public SceneItemMetadata AssetMetadata { get; private set; }

        public UIClipFolder(
            StudioFolder folder,
            System.Func<DragAndDropOperationEventArgs, UIClipFolder, Task> dragAndDropReceivedCallback
        ) : base(folder)
        {
            DragAndDropReceivedCallback = dragAndDropReceivedCallback;
            FolderItems = new EventList<ISceneOutlinerItem>();
        }

        /// <summary>
        /// Only records the flag; unlike the other setters it raises no update.
        /// </summary>
        public void StartInRenameState(bool state)
        {
            ShouldBeInRenameStateOnCreation = state;
        }

        public void AddChildItem(ISceneOutlinerItem clip)
        {
            FolderItems.Add(clip);
            RaiseOnValueUpdated();
        }

        public void RemoveChildItem(ISceneOutlinerItem clip)
        {
            FolderItems.Remove(clip);
            RaiseOnValueUpdated();
        }

        public override string GetInfoText()
        {
            var baseValues = base.GetInfoText();
            // Counts subfolders as well as clips; two clips and one subfolder append "Clips in
            // folder: <b>3</b>" on a new line.
            var additionalInfo = $"\nClips in folder: <b>{FolderItems.Count}</b>";
            return $"{baseValues}{additionalInfo}";
        }

        public void UpdateMetadata(SceneItemMetadata metadata) => UpdateModifiableMetadata(metadata);

        public void UpdateModifiableMetadata(SceneItemMetadata metadata)
        {
            AssetMetadata = metadata;
            RaiseOnValueUpdated();
        }
    }
}
