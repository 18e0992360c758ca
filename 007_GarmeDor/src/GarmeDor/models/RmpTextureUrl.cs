/*
 * Pairs a texture_id with the URL for that texture.
 */
using Newtonsoft.Json;
using GarmeDor.models;

namespace GarmeDor.models
{
    public class RmpTextureUrl
    {
        public string texture_id { get; set; }
        public string url { get; set; }
    }
}
