/*
 * Serializable kinds of library asset, numbered from one so zero has no name.
 */
using System;

[Serializable]
public enum LibraryAssetType
{
    Actor = 1,
    Box = 2,
    Character = 3,
    Environment = 4,
    Animation = 5,
    Camera = 6,
    Pose = 7,
    Light = 8,
    Prop = 9
}
