/*
 * Subscribes warning, error and memory profilers to the booted Studio's profiler, logs through
 * Unity's Debug, and lets the boot loop run briefly so the counts update. It then checks that an
 * unsubscribed profiler stops counting. xUnit calls Dispose after each test, which tears the
 * booted Studio down.
 */
using System;
using DorvaTix.Profilers;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Managers
{
    /// <summary>The started Studio's profilers: log counts from the messages the runtime passes on, memory sampled each frame.</summary>
    [Collection("Unity")]
    public class RuntimeProfilerTests : IDisposable
    {
        readonly BootedStudioTests booted = new BootedStudioTests();

        public void Dispose() => booted.Dispose();

        [Fact]
        public void The_log_profilers_count_the_warnings_and_errors_logged_while_subscribed_and_the_memory_profiler_samples_the_frames()
        {
            var runtime = UnityEngine.Object.FindObjectOfType<StudioRuntimeUnity>();
            var profiler = StudioRuntimeUnity.jalvorixProfiler;
            // The factory lambda builds each log profiler with the runtime as its message source.
            var warnings = profiler.Subscribe(() => new WarningMessageCountProfiler(runtime));
            var errors = profiler.Subscribe(() => new ErrorMessageCountProfiler(runtime));
            var memory = profiler.Subscribe<TotalUsedMemoryProfiler>();

            Debug.LogWarning("Disk almost full");
            Debug.LogWarning("Disk almost full");
            Debug.LogError("Disk full");
            // The condition is never true, so RunUntil simply runs the loop for the full 100 ms,
            // giving the logged messages and a memory sample time to arrive.
            booted.boot.RunUntil(() => false, TimeSpan.FromMilliseconds(100));
            // Two warnings and one error are logged above, giving (2, 1).
            Assert.Equal((2, 1), (warnings.currentValue, errors.currentValue));
            Assert.True(memory.currentValue > 0);

            profiler.Unsubscribe(warnings);
            Debug.LogWarning("Disk almost full");
            // The warning logged after Unsubscribe leaves the count at 2.
            Assert.Equal(2, warnings.currentValue);
            profiler.Unsubscribe(errors);
            profiler.Unsubscribe(memory);
        }
    }
}
