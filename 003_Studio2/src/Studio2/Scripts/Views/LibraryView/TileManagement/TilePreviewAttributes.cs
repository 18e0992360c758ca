/*
 * Bundles a tile entry with its preview attributes as hover event data. Defines the mutable
 * per-tile preview state: whether the camera moved, two pivot rotations, the camera position and
 * the playback time. The tiles manager stores this state per tile and reuses it across hovers.
 */
using System;
using EntityTypes;
using Studio2.Scripts.Views.LibraryView.LibraryAssetEntry;
using UnityEngine;

namespace Studio2.Scripts.Views.LibraryView.TileManagement
{
    public class TilePreviewArgs : EventArgs
    {
        public TilePreviewArgs(LibraryTileEntry tileEntry, TilePreviewAttributes previewAttributes)
        {
            this.tileEntry = tileEntry;
            this.previewAttributes = previewAttributes;
        }

        public LibraryTileEntry tileEntry;
        public TilePreviewAttributes previewAttributes;
    }

    public class TilePreviewAttributes
    {
        public bool hasCameraMoved;
        public Vector3 cameraPivotOuterObjectRotation;
        public Vector3 cameraPivotInnerObjectRotation;
        public Vector3 previewCameraPosition;
        public TimeLong playbackTime;
    }
}
