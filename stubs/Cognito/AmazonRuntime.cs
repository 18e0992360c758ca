// Stand-in for the AWS SDK core types that Auth.cs names (Amazon.RegionEndpoint, Amazon.Runtime credentials).
// Sign-in runs against Stubs.Cognito.UserPoolStore in this process, so they only carry their values.
namespace Amazon
{
    public sealed class RegionEndpoint
    {
        public static readonly RegionEndpoint USEast1 = new RegionEndpoint();
    }
}

namespace Amazon.Runtime
{
    public abstract class AWSCredentials
    {
    }

    public class AnonymousAWSCredentials : AWSCredentials
    {
    }
}
