/*
 * Event payload carrying a folder to remove and whether its contents are deleted.
 */
using System;
using StudioRuntimes.Utilities;

public class RemoveFolderRequestArgs : EventArgs {
    public StudioFolder folder;
    public bool deleteContents;
}
