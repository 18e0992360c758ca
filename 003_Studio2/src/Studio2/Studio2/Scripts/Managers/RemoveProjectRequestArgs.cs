/*
 * Event payload carrying a project to remove and its scene count.
 */
using System;
using GarmeDor.models;

public class RemoveProjectRequestArgs : EventArgs {
    public RmpProject project;
    public int scenesInProjectCount;
}
