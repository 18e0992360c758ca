/*
 * Graph key kinds, the panel's Content and Filter modes, and a one-method graph refresh interface.
 */
using System;

namespace Studio2.Scripts.Views.GraphView.UI
{
    public enum GraphKeyTypes
    {
        TimeFloatKey, TimeFloatBezierKey
    }

    [Serializable]
    public enum GraphPanelContentEnum
    {
        Content,
        Filter
    }

    public interface IGraphRefresh
    {
        void RefreshGraph();
    }
}
