/*
 * User record from the server. UserRole turns the role string into an RmpUserRole on each read,
 * and RmpTeamLicense reuses the same mapping.
 */
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpUser
    {
        public UserId user_id { get; set; }
        public string email { get; set; }
        public string role { get; set; }
        public string given_name { get; set; }
        public string family_name { get; set; }

        public RmpUserRole UserRole => UserRoleFromString(role);

        /// <summary>
        /// Public for unit testing reasons;
        /// </summary>
        public static RmpUserRole UserRoleFromString(string role)
        {
	        RmpUserRole res;
            switch (role)
            {
                case "OWNER":
	                res = RmpUserRole.Owner;
	                break;
                case "BILLING_ADMIN":
	                res = RmpUserRole.Admin;
	                break;
                case "CREATOR":
	                res = RmpUserRole.Creator;
	                break;
                case "MEMBER":
	                res = RmpUserRole.Member;
	                break;
                case "VIEWER":
	                res = RmpUserRole.Viewer;
	                break;
                default:
	                res = RmpUserRole.Viewer;
	                break;
            }
            return res;
        }
    }
}
