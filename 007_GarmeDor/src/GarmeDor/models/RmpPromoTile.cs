/*
 * Promotional tile read from JSON, with Unix timestamps turned into DateTime values by
 * UnixDateTimeConverter. Two tiles count as equal when their Id matches, whatever their other
 * fields hold.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GarmeDor.models
{
    public class RmpPromoTile : IEquatable<RmpPromoTile>
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }
        public string ImageUrl { get; set; }
        public string Link { get; set; }

        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime CreatedAt { get; set; }
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Ticks count 100-nanosecond units from year 1, not Unix time. For example, a tile created
        /// at the Unix epoch gives 621355968000000000.
        /// </summary>
        [JsonIgnore]
        public long CreatedAtLong => CreatedAt.Ticks;
        [JsonIgnore]
        public long UpdatedAtLong => UpdatedAt.Ticks;

        public bool Equals(RmpPromoTile other)
        {
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            var objAsTarget = obj as RmpPromoTile;
            return objAsTarget != null && Equals(objAsTarget);
        }

        public override string ToString()
        {
            return string.Format("[{0}] {1} | Title: {2} | Category: {3} | Image: {4} | Link: {5} | Created: {6} | Last updated: {7} ",
                Id,
                Name,
                Title,
                Category,
                ImageUrl,
                Link,
                CreatedAt,
                UpdatedAt);
        }

        /// <summary>
        /// Hashes Id alone, so hash sets and dictionary keys agree with Equals, which also compares
        /// only Id.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
