using System;
using GarmeDor.models.ValueObjects;

namespace StudioRuntimes
{
    /// <summary>Who made a scene element and when, as the team API keeps it.</summary>
    public class SceneElementMetadata
    {
        public UserId CreatedBy { get; }
        public DateTime CreatedAt { get; }
        public DateTime LastModified { get; }

        public SceneElementMetadata(string createdBy, DateTime createdAt, DateTime lastModified)
        {
            CreatedBy = UserId.FromString(createdBy);
            CreatedAt = createdAt;
            LastModified = lastModified;
        }
    }
}
