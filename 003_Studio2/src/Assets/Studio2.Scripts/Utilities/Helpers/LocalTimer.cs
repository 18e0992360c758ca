/*
 * Counts elapsed time each frame while running and writes it to a TextMeshPro label. It can also
 * raise a one-shot event when a chosen second mark is passed. SetTimerEvent arms the mark, and
 * StartStopWatch and StopStopwatch gate Update. Stopping resets the count to zero and redraws the
 * label.
 */
namespace Assets.Studio2.Scripts.UI
{
    using JetBrains.Annotations;
    using System;
    using TMPro;
    using UnityEngine;

    [UsedImplicitly]
    public class LocalTimer : MonoBehaviour
    {
        /// <summary>
        /// Receives the armed threshold, not the elapsed time, which can overshoot it by up to one
        /// frame's deltaTime.
        /// </summary>
        public event EventHandler<float> onSecondsTimerReached;

        public TMP_Text currentTimeText;
        public bool stopwatchActive { get; private set; } = false;
        public float currentTime { get; private set; }

        private float triggerAtSeconds;

        private void Start()
        {
            currentTime = 0f;
        }

        private void Update()
        {
            if (!stopwatchActive)
            {
                return;
            }

            currentTime += Time.deltaTime;
            SetCurrentTimeText();

            // A threshold of zero or less means disarmed. Clearing it after firing makes the event
            // fire once per SetTimerEvent call.
            if (triggerAtSeconds > 0 && currentTime >= triggerAtSeconds)
            {
                onSecondsTimerReached?.Invoke(this, triggerAtSeconds);
                triggerAtSeconds = 0;
            }
        }

        public void SetTimerEvent(float atSeconds)
        {
            triggerAtSeconds = atSeconds;
        }

        public void SetStopwatch(bool value)
        {
            if (value)
            {
                StartStopWatch();
            }
            else
            {
                StopStopwatch();
            }
        }

        public void StartStopWatch()
        {
            stopwatchActive = true;
        }

        public void StopStopwatch()
        {
            stopwatchActive = false;
            currentTime = 0;
            SetCurrentTimeText();
        }

        private void SetCurrentTimeText()
        {
            // Formats minutes, seconds and hundredths, so 75.5 seconds shows as "01:15:50".
            // Minutes roll over past an hour, so 3725 seconds shows "02:05:00".
            currentTimeText.text = TimeSpan.FromSeconds(currentTime).ToString(@"mm\:ss\:ff");
        }
    }
}
