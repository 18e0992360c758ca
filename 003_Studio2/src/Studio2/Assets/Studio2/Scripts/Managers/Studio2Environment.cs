/*
 * Resolves which AuthEnvironment the studio runs against, defaulting to PRODUCTION until settings
 * supply a value and fixed from the first read onward.
 */
using System;
using GarmeDor.models.auth;
using Jalvorix.Configuration;

public static class Studio2Environment
{
    public static AuthEnvironment Environment => s_lazyEnvironment.Value;

    private static System.Lazy<AuthEnvironment> s_lazyEnvironment = new(() => AuthEnvironment.PRODUCTION);

    public static void ConfigureStudioEnvironment(this ISettings settings, bool throwIfCreated = true)
    {
        // Once Environment has been read the value is locked: configuring again throws, or is
        // quietly ignored when throwIfCreated is false.
        if (s_lazyEnvironment.IsValueCreated)
        {
            if (throwIfCreated)
            {
                throw new InvalidOperationException("Environment already created");
            }
            return;
        }

        {
            var environmentString = settings.GetValue(
                "DebugSettings.Environment",
                (string)null);
            // A missing or unparseable setting leaves the PRODUCTION default in place.
            if (Enum.TryParse<AuthEnvironment>(environmentString, out var environment))
                s_lazyEnvironment = new(() => environment);
        }
    }
}
