/*
 * A static class that exposes one compile-time constant string named Version.
 */
using JalvorixSession.models;
using Studio2.Scripts.Generated;

namespace Studio2.Scripts.Generated
{
    public static class LicenseInfo
    {
        public const string Version = "2.0.1";
    }
}
