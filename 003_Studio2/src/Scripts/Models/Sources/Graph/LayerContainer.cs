/*
 * Pairs an animation layer with the list of time curves listed under it in the graph panel.
 */
using Assets.Studio2.Scripts.Views.GraphView;
using Entities.Abstractions.Generics;
using Entities.Animation.Layers;

namespace Studio2.Scripts.Views.GraphView.UI
{
    public class LayerContainer
    {
        public BaseLayer layer;
        public readonly EventList<TimeCurveContainer> timeCurves;

        /// <summary>
        /// A null layer, as GraphPanel uses for a lone action, yields an empty name; otherwise the
        /// name is the layer GUID as text.
        /// </summary>
        public string name => layer?.guid.ToString() ?? "";

        public LayerContainer(BaseLayer layer, EventList<TimeCurveContainer> timeCurves)
        {
            this.layer = layer;
            this.timeCurves = timeCurves;
        }
    }
}
