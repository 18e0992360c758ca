/*
 * Wraps a folder asset and keeps a list of the scene elements assigned to it. UpdateFolder copies
 * the name, id, path and guid from an asset, both at construction and on later refreshes. It
 * raises onFolderNameChanged only when a refresh brings a different name. Elements are added
 * without duplicates, and elements and folderContents expose the same list.
 */
using System;
using System.Collections.Generic;
using Entities;
using EntityTypes.Folders;
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;

namespace StudioRuntimes.Utilities
{
    /// <summary>A folder of a scene's clips or assets, backed by a folder asset of the team API.</summary>
    public class StudioFolder : ISceneElement
    {
        private readonly List<ISceneElement> _elements = new List<ISceneElement>();
        /// <summary>
        /// Name from the last applied asset, compared with the next asset's name to detect a
        /// rename.
        /// </summary>
        private string _knownName;

        public RmpAsset asset { get; private set; }
        public FolderId folderId { get; private set; }
        public string folderName => asset?.name;
        public string folderPath { get; private set; }
        public FolderCategory folderCategory { get; }
        public IReadOnlyList<ISceneElement> elements => _elements;
        public IReadOnlyList<ISceneElement> folderContents => _elements;
        public string name => folderName;
        /// <summary>
        /// Starts as a random guid and is replaced only when the asset id parses as a guid.
        /// </summary>
        public Guid guid { get; private set; } = Guid.NewGuid();

        /// <summary>Raised with the new name when an update renames the folder.</summary>
        public event EventHandler<string> onFolderNameChanged;

        public StudioFolder(RmpAsset asset, FolderCategory folderCategory = FolderCategory.Media)
        {
            this.folderCategory = folderCategory;
            UpdateFolder(asset);
        }

        public void UpdateFolder(RmpAsset newAsset)
        {
            // During the constructor's call asset is still null, so the first update never counts
            // as a rename. newAsset must not be null, since its name is read next.
            bool renamed = asset != null && _knownName != newAsset.name;
            _knownName = newAsset.name;
            asset = newAsset;
            // When the id does not parse, guid keeps its previous value, random or earlier parsed.
            if (Guid.TryParse(newAsset.asset_id?.Value, out Guid assetGuid))
                guid = assetGuid;
            folderId = FolderId.FromString(newAsset.asset_id?.Value);
            folderPath = newAsset.folder_path;
            if (renamed)
                onFolderNameChanged?.Invoke(this, newAsset.name);
        }

        public bool IsPopulated() => _elements.Count > 0;

        public bool Contains(ISceneElement element) => _elements.Contains(element);

        public void AddElementToFolder(ISceneElement element)
        {
            // Duplicates are skipped; Contains uses the element's equality.
            if (!_elements.Contains(element))
                _elements.Add(element);
        }

        public void RemoveElementFromFolder(ISceneElement element) => _elements.Remove(element);

        public void EmptyContents() => _elements.Clear();
    }
}
