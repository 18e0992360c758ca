/*
 * Serializable kind of content the details panel shows, with None as zero.
 */
using System;

[Serializable]
public enum DetailsPanelType
{
    None = 0,
    Entity = 1,
    Clip = 2,
    Action = 3
}
