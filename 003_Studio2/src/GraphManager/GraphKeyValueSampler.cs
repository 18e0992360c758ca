/*
 * Estimates the value range of the parent entry's float curve by evaluating it at evenly spaced
 * times. FocusOnGraph then recentres the graph's height window on the midpoint of that range.
 * Sampling happens once in Start, so later focusing uses values taken at that point.
 */
using Studio2.Scripts.Models.Sources.Graph.GraphSettings;
using Entities.Animation.AnimXCurves;
using EntityTypes;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Models.Sources.Graph;
using UnityEngine;

namespace Studio2.Scripts.Views.GraphView.UI
{
    public class GraphKeyValueSampler : MonoBehaviour
    {
        private int maxNumberOfSamples = 20;
        
        private float min = float.MaxValue;
        private float max = float.MinValue;
        
        private FloatCurve graphKeyData;
        private float medianFromSample;

        private IGraphSettings settings => StudioUIManager.config.graphSettings;

        private void Start()
        {
            // The parent must hold a DataViewEntry of BaseGraphCurveBrush whose curve is a
            // FloatCurve.
            graphKeyData = (FloatCurve)GetComponentInParent<DataViewEntry<BaseGraphCurveBrush>>().value.curveContainer.curve;
            SampleCurve();
        }

        private void SampleCurve()
        {
            float startTime = graphKeyData.startTime.GetSeconds();
            float duration = graphKeyData.duration.GetSeconds();

            // Samples i=1..20 fall at startTime + duration*(i-1)/19, so both ends are included.
            // For example, start 0 and duration 19 s give one sample per second from 0 to 19.
            for (int i = 1; i <= maxNumberOfSamples; i++)
            {
                float keyValue = graphKeyData.Evaluate(new TimeLong((double)(startTime + duration * (i - 1) / (maxNumberOfSamples - 1))));
                if (keyValue < min)
                    min = keyValue;
                if (keyValue > max)
                    max = keyValue;
            }

            // Midpoint of the sampled range, not a statistical median: samples spanning -2..6 give
            // 2.
            medianFromSample = (max + min) / 2f;
        }

        public void FocusOnGraph()
        {
            // Keeps the current visible span and moves it to the midpoint. With a window of 0..10
            // and midpoint 2, halfRange is 5, so the max becomes 7 and then the min about -3. The
            // second call reads the max already updated by the first.
            float halfRange = 
                (settings.maxHeight.Value - settings.minHeight.Value) / 2f;

            //Set upper half to max
            settings.SetHeightValues(
                settings.minHeight,
                medianFromSample + halfRange);

            //Set lower half to min
            settings.SetHeightValues(
                medianFromSample - halfRange - 0.000001f,
                settings.maxHeight);
        }
    }
}
