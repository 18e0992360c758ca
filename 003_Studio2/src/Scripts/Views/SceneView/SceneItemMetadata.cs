/*
 * Immutable value holding who created a scene item and when it was created and last modified, kept
 * as raw long values.
 */
using Entities.Helper;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public readonly struct SceneItemMetadata
    {
        public SceneItemMetadata(string createdBy, long createdAt, long lastModified)
        {
            CreatedBy = createdBy;
            CreatedAt = createdAt;
            LastModified = lastModified;
        }

        public string CreatedBy { get; }
        public long CreatedAt { get; }
        public long LastModified { get; }
    }
}
