/*
 * Motion asset from the catalogue, with tag lists, timing and loop settings, and nested
 * organization and price objects. RmpCart and RmpOrder reuse it for their item lines.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpMotionAsset
    {
        public AssetId id { get; set; }
        public List<string> basic_motions { get; set; }
        public List<string> categories { get; set; }
        public List<string> sub_categories { get; set; }
        public List<string> emotions { get; set; }
        public List<string> terrains { get; set; }
        public string title { get; set; }
        public string original_title { get; set; }
        public string description { get; set; }
        public RmpOrganization organization { get; set; }
        public int duration_seconds { get; set; }
        public int frame_count { get; set; }
        public int fps { get; set; }
        public bool isLooping { get; set; }
        public int loop_frame_start { get; set; }
        public int loop_frame_end { get; set; }
        public int start_frame { get; set; }
        public int end_frame { get; set; }
        /// <summary>
        /// Nests an RmpPrice, whose id is a PriceCategory and which carries USD and EUR amounts as
        /// floats.
        /// </summary>
        public RmpPrice price_category { get; set; }
        public int updated_at { get; set; }
        public ActorGender actor_gender { get; set; }
    }
}
