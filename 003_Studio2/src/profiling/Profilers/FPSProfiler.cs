/*
 * Measures frame rate from Time.unscaledDeltaTime on each Update, which should run once per frame.
 * The samples go into a ring buffer whose size defaults to 1024. It reports the current FPS, the
 * average over the stored samples, and low-percentile figures averaged from the smallest sorted
 * samples.
 */
using DorvaTix.Data;
using System;
using UnityEngine;

namespace DorvaTix.Profilers
{
    public class FPSProfiler : IStudioProfiler<double>
    {
        #region Constructor_Init
        /// <summary>
        /// Read when the parameterless constructor runs. 1024 gives 10 samples for the 1% figure
        /// and 1 for the 0.1% figure.
        /// </summary>
        public static int DEFAULT_SAMPLE_SIZE = 1024;
        private short[] m_fpsSamples;
        private short[] m_fpsSamplesSorted;
        /// <summary>
        /// Number of filled slots; it grows to capacity and then stays there.
        /// </summary>
        private short m_fpsSamplesCount;
        public short m_fpsSamplesCapacity { get; private set; }

        /// <summary>
        /// Next slot to write; it wraps to 0, so once the buffer is full the oldest sample is
        /// overwritten.
        /// </summary>
        private short m_indexSample;

        public short CurrentFPS { get; private set; }
        public short AverageFPS { get; private set; }
        public short OnePercentFPS { get; private set; }
        public short Zero1PercentFps { get; private set; }

        private float m_unscaledDeltaTime;

        private short m_onePercentSamples = 10;
        private short m_zero1PercentSamples = 1;

        public FPSProfiler() : this(DEFAULT_SAMPLE_SIZE)
        {

        }

        public FPSProfiler(int noSamples)
        {
            m_fpsSamplesCapacity = (short)noSamples;
            m_fpsSamples = new short[m_fpsSamplesCapacity];
            m_fpsSamplesSorted = new short[m_fpsSamplesCapacity];
            // Integer division; for example, 1024 / 100 = 10 and 1024 / 1000 = 1.
            m_onePercentSamples = (short)(m_fpsSamplesCapacity / 100);
            m_zero1PercentSamples = (short)(m_fpsSamplesCapacity / 1000);
        }
        #endregion

        public double currentValue { get { return CurrentFPS; } }

        public void Dispose()
        { }

        public void Update()
        {
            // Gets Time Between Previous Frame
            m_unscaledDeltaTime = Time.unscaledDeltaTime;

            // Unscaled time ignores Time.timeScale; for example, a delta of 0.02 s gives 50 FPS.
            CurrentFPS = (short)Mathf.RoundToInt(1.0f / m_unscaledDeltaTime);


            // Add Sample
            uint accumulatedFrames = 0;

            m_fpsSamples[m_indexSample] = CurrentFPS;

            m_indexSample++;
            if (m_indexSample >= m_fpsSamplesCapacity)
            {
                m_indexSample = 0;
            }

            if (m_fpsSamplesCount < m_fpsSamplesCapacity)
            {
                m_fpsSamplesCount++;
            }

            // Average
            for (int i = 0; i < m_fpsSamplesCount; i++)
            {
                accumulatedFrames += (uint)m_fpsSamples[i];
            }

            // Divides only by the filled slots, so early frames are not pulled down by empty zero
            // slots.
            AverageFPS = (short)(accumulatedFrames / (float)m_fpsSamplesCount);


            // 1%
            // Sort
            m_fpsSamples.CopyTo(m_fpsSamplesSorted, 0);
            // Sorts the whole buffer ascending, so any unfilled zero slots come first.
            Array.Sort(m_fpsSamplesSorted, (x, y) =>
            {
                return x.CompareTo(y);
            });

            // Count
            bool firstTimeAssigned = false;
            uint accumulated_1_prec = 0;
            short count_1_pct = m_fpsSamplesCount < m_onePercentSamples ? m_fpsSamplesCount : m_onePercentSamples;
            short count_0_1_pct = m_fpsSamplesCount < m_zero1PercentSamples ? m_fpsSamplesCount : m_zero1PercentSamples;
            // Skips those leading zeros; for example, with capacity 1024 and 300 samples, reading
            // starts at index 724.
            short index = (short)(m_fpsSamplesCapacity - m_fpsSamplesCount);
            {
                for (short i = index; i < (index + count_1_pct); i++)
                {
                    accumulated_1_prec += (ushort)m_fpsSamplesSorted[i];
                    if (!firstTimeAssigned && i >= (count_0_1_pct - 1))
                    {
                        firstTimeAssigned = true;
                        // With the default sizes this is the single lowest sample.
                        Zero1PercentFps = (short)(accumulated_1_prec / (float)m_zero1PercentSamples);
                    }
                }
            }

            // With the default sizes this is the sum of the lowest ten samples divided by ten.
            OnePercentFPS = (short)(accumulated_1_prec / (float)m_onePercentSamples);
        }
    }
}
