using GarmeDor.models.ValueObjects;

namespace StudioRuntimes
{
    /// <summary>What the user chose for a recording: the clip's name and the folder it goes to.</summary>
    public class RecordingContext
    {
        public string CustomClipName { get; set; }
        public FolderId FolderId { get; set; }
    }
}
