/*
 * Holds the sign-up form values: credentials, name, job area, organization size and whether the
 * user opted into the mailing list.
 */
namespace GarmeDor.models.auth {
    public class SignUpParams {
        public string email { get; set; }
        public string password { get; set; }
        public string givenName { get; set; }
        public string familyName { get; set; }
        public JobArea jobArea { get; set; }
        public OrganizationSize organizationSize { get; set; }
        public bool optInMailingList { get; set; }
    }
}
