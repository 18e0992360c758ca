/*
 * Keeps the x-axis grid drawing of the graph view in step with the shared graph settings. On start
 * it hands the GridDraw its brush, stretches its own rect over the parent and paints. Every
 * settings change and every re-enable repaints through RefreshGraph.
 */
using Studio2.Scripts.Models.Sources.Graph;
using Studio2.Scripts.Views.GraphView.ComputeShaders;
using UnityEngine;

namespace Studio2.Scripts.Views.GraphView.UI
{
    public class GraphAxisX : MonoBehaviour, IGraphRefresh
    {
        /// <summary>
        /// Default brush given to the drawing in Start, before the first paint there.
        /// </summary>
        [SerializeField] IRelativeBrush brush = new RelativeBrushZeroX();
        [SerializeField] GridDraw drawing;

        private void Awake()
        {
            // Subscribed on the shared config here and removed in OnDestroy, so the config stops
            // calling into this component once it is destroyed.
            StudioUIManager.config.graphSettings.onValueChanged += GraphSettings_onValueChanged;
        }

        void GraphSettings_onValueChanged(object sender, System.EventArgs e)
        {
            RefreshGraph();
        }

        protected void Start()
        {
            drawing.SetBrush(brush);
            var rectTransform = UnityHelper.GetRectTransform(this);
            // Anchors 0..1 with zero offsets make the rect exactly cover its parent.
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMax = Vector2.zero;
            rectTransform.offsetMin = Vector2.zero;
            drawing.RefreshPainting();
        }

        private void OnEnable()
        {
            drawing.RefreshPainting();
        }

        void OnDestroy()
        {
            StudioUIManager.config.graphSettings.onValueChanged -= GraphSettings_onValueChanged;
        }

        public void RefreshGraph()
        {
            drawing.RefreshPainting();
        }
    }
}
