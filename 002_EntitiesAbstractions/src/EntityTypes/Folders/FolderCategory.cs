namespace EntityTypes.Folders {
    /// <summary>What a scene folder holds.</summary>
    public enum FolderCategory {
        Legacy = 0,
        Media = 1,
        Clip = 2,
        Clips = Clip
    }
}
