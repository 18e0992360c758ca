/*
 * Links one user to the URL of their avatar image.
 */
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpUserAvatar
    {
        public UserId user_id { get; set; }
        public string image_url { get; set; }
    }
}
