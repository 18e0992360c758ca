/*
 * Serializable kind of graph curve: float or quaternion values over linear time.
 */
using System;

namespace Assets.Studio2.Scripts.Views.GraphView.UI
{
    [Serializable]
    public enum CurveEntryType
    {
        LinearTimeFloat = 0,
        LinearTimeQuaternion = 1
    }
}
