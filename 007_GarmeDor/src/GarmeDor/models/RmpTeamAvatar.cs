/*
 * Links one team to the URL of its avatar image.
 */
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpTeamAvatar
    {
        public TeamId team_id { get; set; }
        public string image_url { get; set; }
    }
}
