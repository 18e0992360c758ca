/*
 * Turns a search-index hit into the view model of a library motion. The hit constructor copies the
 * hit's fields into the nested metadata object, replacing null lists with empty ones and deriving
 * the price tier. The parameterless constructor leaves every field at its default. Equality and
 * hashing go by asset id only, so instances built from different hits of one motion are equal and
 * collapse to one entry in sets and dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GarmeDor.models.ValueObjects;
using TeamSearch.models;

namespace JalvorixSession.models
{
    /// <summary>A motion of the library as its views show it.</summary>
    public class MotionLibraryAssetViewData : IEquatable<MotionLibraryAssetViewData>
    {
        public enum MoLibAssetPriceCategories
        {
            Free,
            Paid,
        }

        /// <summary>The motion's data from the search index.</summary>
        public class MolibAssetMetaData
        {
            public AssetId asset_id { get; set; }
            public float price_usd { get; set; }
            public MoLibAssetPriceCategories price_tier { get; set; }
            public int fps { get; set; }
            public string publisher { get; set; }
            public string publisher_name { get; private set; }
            public List<string> categories { get; set; }
            public List<string> sub_categories { get; set; }
            public List<string> basic_motions { get; set; }
            public int start_frame { get; set; }
            public int end_frame { get; set; }
            public string actor_gender { get; set; }
            public bool is_looping { get; set; }
            public string title { get; set; }
            public float price_eur { get; set; }
            public int loop_frame_start { get; set; }
            public int loop_frame_end { get; set; }
            public double created_at { get; set; }
            public double updated_at { get; set; }
            public List<string> custom_tags { get; set; } = new List<string>();

            public void SetPublisherName(string name) => publisher_name = name;
        }

        public string name { get; set; }
        public string Name => name;
        public string creator_name
        {
            // publisher_name stays null until SetPublisherName runs, so the getter shows the raw
            // publisher from the hit until then; setting null brings that fallback back.
            get => molibAssetMetaData.publisher_name ?? molibAssetMetaData.publisher;
            set => molibAssetMetaData.SetPublisherName(value);
        }
        public string CreatorName => creator_name;
        public MolibAssetMetaData molibAssetMetaData { get; } = new MolibAssetMetaData();

        public MotionLibraryAssetViewData()
        {
        }

        public MotionLibraryAssetViewData(MotionLibraryAssetHit hit)
        {
            name = hit.title;
            molibAssetMetaData.asset_id = AssetId.FromString(hit.objectID);
            molibAssetMetaData.price_usd = hit.price_usd;
            // Free when the index's tier reads "free" in any letter case or the USD price is zero
            // or below, Paid otherwise: tier "PAID" at 0.00 gives Free, tier "Free" at 4.99 gives
            // Free, a null tier at 4.99 gives Paid.
            molibAssetMetaData.price_tier = string.Equals(hit.price_tier, nameof(MoLibAssetPriceCategories.Free), StringComparison.OrdinalIgnoreCase) || hit.price_usd <= 0
                ? MoLibAssetPriceCategories.Free : MoLibAssetPriceCategories.Paid;
            molibAssetMetaData.fps = hit.fps;
            molibAssetMetaData.publisher = hit.publisher;
            // Null lists become empty ones so views can enumerate categories, sub-categories and
            // basic motions without null checks.
            molibAssetMetaData.categories = hit.categories ?? new List<string>();
            molibAssetMetaData.sub_categories = hit.sub_categories ?? new List<string>();
            molibAssetMetaData.basic_motions = hit.basic_motions ?? new List<string>();
            molibAssetMetaData.start_frame = hit.start_frame;
            molibAssetMetaData.end_frame = hit.end_frame;
            molibAssetMetaData.actor_gender = hit.actor_gender;
            molibAssetMetaData.is_looping = hit.is_looping;
            molibAssetMetaData.title = hit.title;
            molibAssetMetaData.created_at = hit.created_at;
            molibAssetMetaData.updated_at = hit.updated_at;
            // Only looping motions get loop bounds, covering the whole clip from start_frame to
            // end_frame; the others keep 0 and 0.
            if (hit.is_looping)
            {
                molibAssetMetaData.loop_frame_start = hit.start_frame;
                molibAssetMetaData.loop_frame_end = hit.end_frame;
            }
        }

        /// <summary>
        /// Two decimals with a dot and no grouping whatever the machine's culture: 4.5 gives
        /// "4.50", 1234 gives "1234.00".
        /// </summary>
        public string GetPriceString() => molibAssetMetaData.price_usd.ToString("0.00", CultureInfo.InvariantCulture);

        public bool Equals(MotionLibraryAssetViewData other) => other != null && other.molibAssetMetaData.asset_id == molibAssetMetaData.asset_id;
        public override bool Equals(object obj) => Equals(obj as MotionLibraryAssetViewData);
        /// <summary>
        /// Hashes the asset id alone to match Equals; a null id hashes to 0.
        /// </summary>
        public override int GetHashCode() => molibAssetMetaData.asset_id?.GetHashCode() ?? 0;
        public override string ToString() => name;
    }
}
