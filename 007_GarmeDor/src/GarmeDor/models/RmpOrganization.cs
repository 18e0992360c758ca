/*
 * Organization behind a motion asset, with contact details, locations, services, and verification
 * and partner flags. RmpMotionAsset nests it under organization.
 */
using System.Collections.Generic;

namespace GarmeDor.models
{
    public class RmpOrganization
    {
        public string id { get; set; }
        public string name { get; set; }
        public string website { get; set; }
        public string email { get; set; }
        public List<string> locations { get; set; }
        public List<string> imdb { get; set; }
        public bool isVerified { get; set; }
        public List<string> services { get; set; }
        public string short_description { get; set; }
        public bool isPreferredPartner { get; set; }
        public string short_name { get; set; }
    }
}
