/*
 * Exposes the fixed STUDIO platform value through a Lazy wrapper; nothing here changes it.
 */
using System;
using GarmeDor.models;

public static class Studio2Platform
{
    private const RmpUserPlatform STUDIO_PLATFORM = RmpUserPlatform.STUDIO;

    public static RmpUserPlatform Platform => s_lazyPlatform.Value;

    private static readonly Lazy<RmpUserPlatform> s_lazyPlatform = new(() => STUDIO_PLATFORM);
}
