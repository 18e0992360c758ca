/*
 * Serializable choice between the Graphs and LacsElements timeline panels.
 */
using System;

[Serializable]
public enum TimelineElementsPanel
{
    Graphs,
    LacsElements
}
