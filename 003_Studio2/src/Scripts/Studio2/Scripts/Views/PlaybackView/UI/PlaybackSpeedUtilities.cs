using System;
using System.Globalization;

namespace Studio2.Scripts.Views.PlaybackView.UI
{
    /// <summary>The playback speed slider's whole-number steps and their speed multipliers: step 0 plays at normal speed,
    /// negative steps slow down, positive steps speed up; steps past either end keep the end's speed.</summary>
    public static class PlaybackSpeedUtilities
    {
        private static readonly float[] SPEED_MULTIPLIERS = { 0.1f, 0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 2f, 4f };
        private const int NORMAL_SPEED_INDEX = 4;

        public static float GetPlaybackSpeedMultiplier(int sliderValue)
        {
            int index = Math.Clamp(NORMAL_SPEED_INDEX + sliderValue, 0, SPEED_MULTIPLIERS.Length - 1);
            return SPEED_MULTIPLIERS[index];
        }

        public static string GetPlaybackSpeedString(float playbackSpeedMultiplier)
        {
            return playbackSpeedMultiplier.ToString("0.##", CultureInfo.InvariantCulture) + "x";
        }
    }
}
