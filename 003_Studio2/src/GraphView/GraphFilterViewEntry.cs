/*
 * List entry for a graph curve brush, labelled by its name and exposing its short name. Visibility
 * and highlight reads and writes pass straight through to the brush's observable values.
 */
using Studio2.Scripts.Models.Sources.Graph;

namespace Studio2.Scripts.Views.GraphView.UI
{
    public class GraphFilterViewEntry : DataViewEntryWithProperty<LinearTimeFloatGraphCurveBrush>
    {
        protected override string ViewName => value.name;

        public bool VisibleGraph
        {
            get => value.visible.Value;
            set => this.value.visible.Value = value;
        }

        public bool HighlightedGraph
        {
            get => value.highlight.Value;
            set => this.value.highlight.Value = value;
        }

        public string FilterName => value.shortName;
    }
}
