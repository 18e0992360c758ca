/// <summary>
/// Compile-time constant naming the default auth environment: Production.
/// </summary>
public static class Studio2EnvironmentDefaults
{
    public const GarmeDor.models.auth.AuthEnvironment DEFAULT_ENVIRONMENT =
        GarmeDor.models.auth.AuthEnvironment.Production;
}
