/*
 * Redraws every graph key when the visible time span or height span changes size, and skips pure
 * pans. Awake subscribes to graph settings changes and OnDestroy unsubscribes. OnEnable records
 * the starting spans. Each change compares the new spans with the recorded ones and calls
 * GraphKeysManager.RefreshAllEntries when one differs.
 */
using System;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Models.Sources.Graph.GraphSettings;
using UnityEngine;

// ReSharper disable CheckNamespace

namespace Studio2.Scripts.Views.GraphView.UI
{
    public class GraphKeyAnimatorChangeCheck : MonoBehaviour
    {
        [SerializeField] GraphKeysManager graphKeysManager;

        float minTime;
        float maxTime;
        float interval;
        float heightInterval;
        private IGraphSettings graphSettings => StudioUIManager.config.graphSettings;

        private void Awake()
        {
            graphSettings.onValueChanged += GraphSettings_onValueChanged;
        }

        private void OnEnable()
        {
            if (graphSettings != null)
            {
                maxTime = (float) graphSettings.maxTime;
                minTime = (float) graphSettings.minTime;
                interval = maxTime - minTime;
                heightInterval = graphSettings.maxHeight.Value - graphSettings.minHeight.Value;
            }
        }

        private void OnDestroy()
        {
            graphSettings.onValueChanged -= GraphSettings_onValueChanged;
        }

        private void GraphSettings_onValueChanged(object sender, EventArgs e)
        {
            DoUpdate();
        }

        /// <summary>
        /// The time constraints have changed, update all the key positions
        /// </summary>
        private void DoUpdate()
        {
            // Fast match for interval change
            maxTime = (float) graphSettings.maxTime;
            minTime = (float) graphSettings.minTime;
            // Only the width of the time window counts. A pan from 2–5 to 3–6 keeps the interval
            // at 3 and redraws nothing, while 3–7 gives 4 and redraws. Differences within 0.000001
            // count as no change.
            if (Math.Abs(interval - (maxTime - minTime)) > 0.000001f)
            {
                interval = maxTime - minTime;
                ForceRedraw();
                // When both spans change together, this return leaves heightInterval at its old
                // value, so the next settings change redraws again.
                return;
            }

            // If that didn't work, we might have changes to the graph height instead
            if (Math.Abs(heightInterval - (graphSettings.maxHeight.Value - graphSettings.minHeight.Value)) > 0.000001f)
            {
                heightInterval = graphSettings.maxHeight.Value - graphSettings.minHeight.Value;
                ForceRedraw();
                return;
            }
        }

        private void ForceRedraw()
        {
            graphKeysManager.RefreshAllEntries();
        }
    }
}
