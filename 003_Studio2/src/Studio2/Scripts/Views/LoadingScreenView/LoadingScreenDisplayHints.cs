/*
 * Loading-screen groups, Dashboard 0 and Scene 1, and hint types each tagged with a Description
 * string.
 */
using System.ComponentModel;

namespace Studio2.Scripts.Views.LoadingScreenView
{
    public enum LoadingScreenGroups
    {
        Dashboard = 0,
        Scene = 1
    }

    public enum LoadingScreenHintTypes
    {
        [Description("Did you know?")]          DID_YOU_KNOW,
        [Description("Fun fact:")]              FUN_FACT
    }
}
