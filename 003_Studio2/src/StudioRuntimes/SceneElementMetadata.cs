using System;
using GarmeDor.models.ValueObjects;

namespace StudioRuntimes
{
    /// <summary>Who made a scene element and when, as the team API keeps it.</summary>
    public class SceneElementMetadata
    {
        public UserId CreatedBy { get; }
        /// <summary>Unix time in milliseconds.</summary>
        public long CreatedAt { get; }
        /// <summary>Unix time in milliseconds.</summary>
        public long LastModified { get; }

        public SceneElementMetadata(string createdBy, DateTime createdAt, DateTime lastModified)
        {
            CreatedBy = UserId.FromString(createdBy);
            CreatedAt = new DateTimeOffset(createdAt).ToUnixTimeMilliseconds();
            LastModified = new DateTimeOffset(lastModified).ToUnixTimeMilliseconds();
        }
    }
}
