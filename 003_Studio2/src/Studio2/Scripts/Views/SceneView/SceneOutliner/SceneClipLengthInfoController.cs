/*
 * Holds the scene's total clip duration text, its tooltip and the fraction used, for display.
 * UpdateTotalSceneClipsDuration sets all three before raising a single change notification, so
 * listeners never see a mix of old and new values.
 */
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.SceneOutliner
{
    public class SceneClipLengthInfoController : SerializedPropertyBase
    {
        public string SceneClipsTotalDurationText { get; private set; }
        public string SceneClipsTotalDurationTooltip { get; private set; }
        public float SceneClipsTotalDurationPercentageUsed { get; private set; }

        public void UpdateTotalSceneClipsDuration(float percentageUsed, string totalClipsDurationText, string tooltipText)
        {
            SceneClipsTotalDurationPercentageUsed = percentageUsed;
            SceneClipsTotalDurationText = totalClipsDurationText;
            SceneClipsTotalDurationTooltip = tooltipText;

            RaiseOnValueChanged();
        }
    }
}
