/*
 * Serializable sprite size choice from extra small to large, numbered from zero.
 */
using System;

[Serializable]
public enum SpriteSizes
{
    EXTRA_SMALL = 0,
    SMALL = 1,
    LARGE = 2
}
