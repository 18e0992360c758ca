/*
 * Groups the values that select one environment, including its domain, service URL, user pool and
 * client credentials.
 */
namespace GarmeDor.models.auth {
    public class AwsCognitoConfig {
        public string environmentId { get; set; }
        public string domain { get; set; }
        public string cognitoServiceUrl { get; set; }
        public string cognitoUserPoolId { get; set; }
        public string cognitoClientId { get; set; }
        public string cognitoClientSecret { get; set; }
    }
}
