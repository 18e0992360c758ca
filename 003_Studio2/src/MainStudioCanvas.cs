/*
 * Serializable choice between the two top-level canvases: dashboard or scene.
 */
using System;

[Serializable]
public enum MainStudioCanvas
{
    Dashboard,
    Scene
}
