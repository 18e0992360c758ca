/*
 * Dashboard panels with display titles in Description; Recent is an alias of Home and shares both
 * its value and its title.
 */
using System.ComponentModel;

public enum DashboardPanelsEnum
{
    [Description("Home")] Home,
    [Description("Projects")] Projects,
    [Description("Single project")] SingleProject,
    [Description("Motion Library")] MotionLibrary,
    [Description("Samples")] Samples,
    [Description("Team Library")] TeamLibrary,
    [Description("Home")] Recent = Home
}
