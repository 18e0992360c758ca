/*
 * Carries a token request: the request and client IDs, the access and ID tokens, and the user's
 * name and email.
 */
namespace GarmeDor.models.inputs {
	public class RmpRequestTokenInput {
		public string request_id { get; set; }
		public string access_token { get; set; }
		public string id_token { get; set;}
		public string client_id { get; set; }
		public string username { get; set; }
		public string email { get; set; }
		public string family_name { get; set; }
		public string given_name { get; set; }
	}
}
