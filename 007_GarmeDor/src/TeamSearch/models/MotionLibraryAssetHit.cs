/*
 * Mirrors one record of the motion library's search index. Json.NET builds it through the
 * attribute-marked parameterless constructor and then fills the public setters, matching each
 * property name to the record attribute of the same name (letter case aside), so renaming a
 * property loses that attribute. The full constructor sets every property from its arguments, for
 * building hits in code. Attributes a record lacks leave their property at its default: null for
 * strings and lists, 0 or false otherwise.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TeamSearch.models
{
    /// <summary>A motion as the library's search index holds it.</summary>
    public class MotionLibraryAssetHit
    {
        public string objectID { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public List<string> categories { get; set; }
        public List<string> sub_categories { get; set; }
        public string publisher { get; set; }
        public string actor_gender { get; set; }
        public bool is_looping { get; set; }
        /// <summary>
        /// Kept as the index's raw string; MotionLibraryAssetViewData compares it with "Free"
        /// ignoring case and also treats a zero price as free.
        /// </summary>
        public string price_tier { get; set; }
        public float price_usd { get; set; }
        public float duration_seconds { get; set; }
        public int fps { get; set; }
        public List<string> basic_motions { get; set; }
        public int start_frame { get; set; }
        public int end_frame { get; set; }
        public double created_at { get; set; }
        public double updated_at { get; set; }

        [JsonConstructor]
        public MotionLibraryAssetHit()
        {
        }

        public MotionLibraryAssetHit(string objectID, string title, string description, List<string> categories, List<string> sub_categories,
            string publisher, string actor_gender, bool is_looping, string price_tier, float price_usd, float duration_seconds, int fps,
            List<string> basic_motions, int start_frame, int end_frame, double created_at, double updated_at)
        {
            this.objectID = objectID;
            this.title = title;
            this.description = description;
            this.categories = categories;
            this.sub_categories = sub_categories;
            this.publisher = publisher;
            this.actor_gender = actor_gender;
            this.is_looping = is_looping;
            this.price_tier = price_tier;
            this.price_usd = price_usd;
            this.duration_seconds = duration_seconds;
            this.fps = fps;
            this.basic_motions = basic_motions;
            this.start_frame = start_frame;
            this.end_frame = end_frame;
            this.created_at = created_at;
            this.updated_at = updated_at;
        }
    }
}
