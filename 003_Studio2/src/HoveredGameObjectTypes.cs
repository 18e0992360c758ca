/*
 * Serializable kind of hovered object: nothing, or a gizmo.
 */
using System;

[Serializable]
public enum HoveredGameObjectTypes
{
    None = 0,
    Gizmo = 1
}
