/*
 * Token set tied to a request_id, with access, refresh and id tokens, a client id, user identity
 * fields and a timeToLive value.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
	public class RmpRequestTokenInfo
	{
		public string request_id { get; set; }
		public string access_token { get; set; }
		public string refresh_token { get; set; }
		public string id_token { get; set; }
		public string client_id { get; set; }
		public int created_at { get; set; }
		public int last_modified { get; set; }
		public UserId username { get; set; }
		public string email { get; set; }
		public string given_name { get; set; }
		public string family_name { get; set; }
		public int timeToLive { get; set; }
		
	}
}
