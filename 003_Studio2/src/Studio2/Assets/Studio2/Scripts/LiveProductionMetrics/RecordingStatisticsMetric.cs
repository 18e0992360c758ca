/*
 * Samples performance while a clip is recorded and posts the results as separate events tied to
 * the recorded clip's guid. Initiate builds a composite container with three kinds of sampler. An
 * FPS sampler is polled by a timer 60 times per second, and a RAM collection is run by the memory
 * profiler. Each recording SmartsuitProLiveAction in the scene also gets a timer at 10 ticks per
 * second that samples input, solver, hardware and system rates. StopMeasuring halts all samplers,
 * and CompleteAndPost reads the aggregates, posts two events plus four per suit, and drops the
 * container. Closing the scene or the application aborts, which discards the data without posting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Entities;
using Entities.Animation.Actions;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
using Entities.Persistence;
using DorvaTix;
using DorvaTix.Profilers;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;
using StudioRuntimes.JalvorixDevices;
using Studio2.Scripts.Utilities;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public class RecordingStatisticsMetric : BaseLiveProductionMetric
    {
        private static string RECORDING_RAM_EVENTNAME = "recording_ram";
        private static string RECORDING_FPS_EVENTNAME = "recording_fps";
        private static string RECORDING_PACKAGE_RATE_EVENTNAME = "recording_input_package_processing";
        private static string RECORDING_SOLVER_RATE_EVENTNAME = "recording_input_solver_processing";
        private static string RECORDING_HARDWARE_RATE_EVENTNAME = "recording_hardware_rate";
        private static string RECORDING_SYSTEM_RATE_EVENTNAME = "recording_system_rate";

        private static int RECORDING_RAM_EVENTVERSION = 3;
        private static int RECORDING_FPS_EVENTVERSION = 0;
        private static int RECORDING_PACKAGE_RATE_EVENTVERSION = 1;
        private static int RECORDING_SOLVER_RATE_EVENTVERSION = 1;
        private static int RECORDING_HARDWARE_RATE_EVENTVERSION = 1;
        private static int RECORDING_SYSTEM_RATE_EVENTVERSION = 1;

        public RecordingStatisticsMetric(Dictionary<string, object> baseProperties) : base(baseProperties) { }

        private RecordingStatisticsEventContainer recordingStatisticsEventContainer;

        public void Initiate(SceneId sceneId, World world)
        {
            // The Aggregate keeps only live actions that are both recording and
            // SmartsuitProLiveAction. With none, the array is empty and only the FPS and RAM
            // events get posted.
            recordingStatisticsEventContainer = new RecordingStatisticsEventContainer() {
                recordingFpsEventContainer = new RecordingFpsEventContainer() {
                    sceneId = sceneId,
                    world = world,
                    ticksPerSecond = 60f,
                },
                recordingRAMEventContainer = new RecordingRAMEventContainer() {
                    sceneId = sceneId,
                    world = world,
                },
                recordingSmartsuitProStatisticEventContainers = world.animation.sceneLiveActions.Aggregate(new List<RecordingSmartsuitProStatisticEventContainer>(), (list, action) => {
                    if (action.isRecording)
                    {
                        // The as cast yields null for other action types, and the next check skips
                        // them.
                        var smartsuitAction = action as SmartsuitProLiveAction;
                        if (smartsuitAction != null)
                        {
                            list.Add(new RecordingSmartsuitProStatisticEventContainer() {
                                sceneId = sceneId,
                                action = smartsuitAction,
                                ticksPerSecond = 10f,
                            });
                        }
                    }

                    return list;
                }).ToArray(),
            };

            recordingStatisticsEventContainer.Start();

            // Both handlers end in Abort, which removes these same handlers again.
            StudioRuntimeUnity.onApplicationExit += StudioRuntimeUnity_onApplicationExit;
            StudioRuntimeUnity.onSceneClosed += StudioRuntimeUnity_onSceneClosed;
        }

        /// <summary>
        /// Unsubscribes and stops every sampler but keeps the collected data for CompleteAndPost.
        /// The ?. turns the stop into a no-op once Abort or CompleteAndPost has cleared the
        /// container.
        /// </summary>
        public void StopMeasuring()
        {
            StudioRuntimeUnity.onApplicationExit -= StudioRuntimeUnity_onApplicationExit;
            StudioRuntimeUnity.onSceneClosed -= StudioRuntimeUnity_onSceneClosed;

            recordingStatisticsEventContainer?.Stop();
        }

        /// <summary>
        /// Needs a container from Initiate that has not been aborted, since it dereferences it
        /// directly. It reads the aggregates without stopping the samplers; StopMeasuring does
        /// that. Every event carries the clip guid as clip_id.
        /// </summary>
        public Task CompleteAndPost(IClipPlayer recordedClip)
        {
            var postRecordingTasks = new List<Task>();
            postRecordingTasks.Add(PostRecordingFpsEvent(
                recordingStatisticsEventContainer.recordingFpsEventContainer.GetAverageFps(),
                recordingStatisticsEventContainer.recordingFpsEventContainer.GetOnePercentFps(),
                recordingStatisticsEventContainer.recordingFpsEventContainer.GetZeroOnePercentFps(),
                recordingStatisticsEventContainer.recordingFpsEventContainer.GetNumberOfTicks(),
                recordedClip.guid.ToString()));
            postRecordingTasks.Add(PostRecordingRAMEvent(
                recordingStatisticsEventContainer.recordingRAMEventContainer.GetStartMB(),
                recordingStatisticsEventContainer.recordingRAMEventContainer.GetEndMB(),
                recordingStatisticsEventContainer.recordingRAMEventContainer.GetAverageMB(),
                recordingStatisticsEventContainer.recordingRAMEventContainer.GetMinMB(),
                recordingStatisticsEventContainer.recordingRAMEventContainer.GetMaxMB(),
                recordingStatisticsEventContainer.recordingRAMEventContainer.GetNumberOfTicks(),
                recordedClip.guid.ToString()));

            // Four events per recorded suit, covering input processing, solver, hardware and
            // system rates. Each carries the action's DeviceID as hubname and the boost-mode flag
            // read at this moment.
            foreach (var recordingSmartsuitProStatisticEventContainer in recordingStatisticsEventContainer.recordingSmartsuitProStatisticEventContainers)
            {
                postRecordingTasks.Add(PostRecordingInputRateEvent(
                    recordingSmartsuitProStatisticEventContainer.GetAverageInputProcessRate(),
                    recordingSmartsuitProStatisticEventContainer.GetMinInputProcessRate(),
                    recordingSmartsuitProStatisticEventContainer.GetMaxInputProcessRate(),
                    recordingSmartsuitProStatisticEventContainer.action.DeviceID,
                    recordingSmartsuitProStatisticEventContainer.GetIsInBoostMode(),
                    recordedClip.guid.ToString()));
                postRecordingTasks.Add(PostRecordingSolverRateEvent(
                    recordingSmartsuitProStatisticEventContainer.GetAverageSolverRate(),
                    recordingSmartsuitProStatisticEventContainer.GetMinSolverRate(),
                    recordingSmartsuitProStatisticEventContainer.GetMaxSolverRate(),
                    recordingSmartsuitProStatisticEventContainer.action.DeviceID,
                    recordingSmartsuitProStatisticEventContainer.GetIsInBoostMode(),
                    recordedClip.guid.ToString()));
                postRecordingTasks.Add(PostRecordingHardwareRateEvent(
                    recordingSmartsuitProStatisticEventContainer.GetAverageHardwareRate(),
                    recordingSmartsuitProStatisticEventContainer.GetMinHardwareRate(),
                    recordingSmartsuitProStatisticEventContainer.GetMaxHardwareRate(),
                    recordingSmartsuitProStatisticEventContainer.action.DeviceID,
                    recordingSmartsuitProStatisticEventContainer.GetIsInBoostMode(),
                    recordedClip.guid.ToString()));
                postRecordingTasks.Add(PostRecordingSystemRateEvent(
                    recordingSmartsuitProStatisticEventContainer.GetAverageSystemRate(),
                    recordingSmartsuitProStatisticEventContainer.GetMinSystemRate(),
                    recordingSmartsuitProStatisticEventContainer.GetMaxSystemRate(),
                    recordingSmartsuitProStatisticEventContainer.action.DeviceID,
                    recordingSmartsuitProStatisticEventContainer.GetIsInBoostMode(),
                    recordedClip.guid.ToString()));
            }

            // Once the container is dropped, the next recording needs a fresh Initiate.
            recordingStatisticsEventContainer = null;
            return postRecordingTasks.Count > 0 ? Task.WhenAll(postRecordingTasks) : Task.FromResult(true);
        }

        /// <summary>
        /// Stops sampling and throws the samples away without posting anything.
        /// </summary>
        public void Abort()
        {
            StopMeasuring();
            recordingStatisticsEventContainer = null;
        }

        private void StudioRuntimeUnity_onSceneClosed(object sender, IStudioScene e) { Abort(); }

        /// <summary>
        /// Abort finishes synchronously, so an already completed task is returned.
        /// </summary>
        private Task StudioRuntimeUnity_onApplicationExit(object arg1, EventArgs arg2)
        {
            Abort();
            return Task.FromResult(true);
        }

        /// <summary>
        /// The values arrive from the RAM container already in MB, despite the parameter names.
        /// Base properties are copied so each event gets its own dictionary, and Add throws if a
        /// base property already uses one of these keys.
        /// </summary>
        private Task PostRecordingRAMEvent(float startingBytes, float endingBytes, float averageBytes, float minBytes, float maxBytes, long noTicks, String clipId)
        {
            var refinedProperties = new Dictionary<String, object>(GetBaseProperties());
            refinedProperties.Add("start_MB", startingBytes);
            refinedProperties.Add("end_MB", endingBytes);
            refinedProperties.Add("avg_MB", averageBytes);
            refinedProperties.Add("no_ticks", noTicks);
            refinedProperties.Add("min_MB", minBytes);
            refinedProperties.Add("max_MB", maxBytes);
            refinedProperties.Add("clip_id", clipId);
            return PostEvent(RECORDING_RAM_EVENTNAME, RECORDING_RAM_EVENTVERSION, refinedProperties);
        }

        private Task PostRecordingFpsEvent(float average, float onePercent, float zeroOnePercent, long noTicks, String clipId)
        {
            var refinedProperties = new Dictionary<String, object>(GetBaseProperties());
            refinedProperties.Add("average_fps", average);
            refinedProperties.Add("one_percent_fps", onePercent);
            refinedProperties.Add("zero_one_percent_fps", zeroOnePercent);
            refinedProperties.Add("no_ticks", noTicks);
            refinedProperties.Add("clip_id", clipId);
            return PostEvent(RECORDING_FPS_EVENTNAME, RECORDING_FPS_EVENTVERSION, refinedProperties);
        }

        /// <summary>
        /// Min and max come in as long values from SampleStatistics and widen to float here.
        /// </summary>
        private Task PostRecordingInputRateEvent(double averageRate, float minRate, float maxRate, String hubname, bool isBoostModeEnabled, String clipId)
        {
            var refinedProperties = new Dictionary<string, object>(GetBaseProperties());
            refinedProperties.Add("avg_rate", averageRate);
            refinedProperties.Add("min_rate", minRate);
            refinedProperties.Add("max_rate", maxRate);
            refinedProperties.Add("hubname", hubname);
            refinedProperties.Add("is_boostmode_enabled", isBoostModeEnabled);
            refinedProperties.Add("clip_id", clipId);
            return PostEvent(RECORDING_PACKAGE_RATE_EVENTNAME, RECORDING_PACKAGE_RATE_EVENTVERSION, refinedProperties);
        }

        private Task PostRecordingSolverRateEvent(double averageRate, float minRate, float maxRate, String hubname, bool isBoostModeEnabled, String clipId)
        {
            var refinedProperties = new Dictionary<string, object>(GetBaseProperties());
            refinedProperties.Add("avg_rate", averageRate);
            refinedProperties.Add("min_rate", minRate);
            refinedProperties.Add("max_rate", maxRate);
            refinedProperties.Add("hubname", hubname);
            refinedProperties.Add("is_boostmode_enabled", isBoostModeEnabled);
            refinedProperties.Add("clip_id", clipId);
            return PostEvent(RECORDING_SOLVER_RATE_EVENTNAME, RECORDING_SOLVER_RATE_EVENTVERSION, refinedProperties);
        }

        /// <summary>
        /// Unlike the input and solver events, min and max stay double, matching
        /// SampleStatisticsDouble.
        /// </summary>
        private Task PostRecordingHardwareRateEvent(double averageRate, double minRate, double maxRate, String hubname, bool isBoostModeEnabled, String clipId)
        {
            var refinedProperties = new Dictionary<string, object>(GetBaseProperties());
            refinedProperties.Add("avg_rate", averageRate);
            refinedProperties.Add("min_rate", minRate);
            refinedProperties.Add("max_rate", maxRate);
            refinedProperties.Add("hubname", hubname);
            refinedProperties.Add("is_boostmode_enabled", isBoostModeEnabled);
            refinedProperties.Add("clip_id", clipId);
            return PostEvent(RECORDING_HARDWARE_RATE_EVENTNAME, RECORDING_HARDWARE_RATE_EVENTVERSION, refinedProperties);
        }

        private Task PostRecordingSystemRateEvent(double averageRate, double minRate, double maxRate, String hubname, bool isBoostModeEnabled, String clipId)
        {
            var refinedProperties = new Dictionary<string, object>(GetBaseProperties());
            refinedProperties.Add("avg_rate", averageRate);
            refinedProperties.Add("min_rate", minRate);
            refinedProperties.Add("max_rate", maxRate);
            refinedProperties.Add("hubname", hubname);
            refinedProperties.Add("is_boostmode_enabled", isBoostModeEnabled);
            refinedProperties.Add("clip_id", clipId);
            return PostEvent(RECORDING_SYSTEM_RATE_EVENTNAME, RECORDING_SYSTEM_RATE_EVENTVERSION, refinedProperties);
        }


        /// <summary>
        /// Passes Start and Stop on to every sampler it holds, FPS and RAM first and then each
        /// suit.
        /// </summary>
        private class RecordingStatisticsEventContainer
        {
            public RecordingFpsEventContainer recordingFpsEventContainer;
            public RecordingRAMEventContainer recordingRAMEventContainer;
            public RecordingSmartsuitProStatisticEventContainer[] recordingSmartsuitProStatisticEventContainers;

            internal void Start()
            {
                recordingFpsEventContainer.StartProfiler();
                recordingRAMEventContainer.StartProfiler();
                foreach (var recordingSmartsuitProStatisticEventContainer in recordingSmartsuitProStatisticEventContainers)
                {
                    recordingSmartsuitProStatisticEventContainer.StartProfiler();
                }
            }

            internal void Stop()
            {
                recordingFpsEventContainer.StopProfiler();
                recordingRAMEventContainer.StopProfiler();
                foreach (var recordingSmartsuitProStatisticEventContainer in recordingSmartsuitProStatisticEventContainers)
                {
                    recordingSmartsuitProStatisticEventContainer.StopProfiler();
                }
            }
        }

        /// <summary>
        /// Polls the shared FPS profiler on a System.Threading.Timer and stores one snapshot per
        /// tick of average, 1% and 0.1% FPS. The getters average these snapshots.
        /// </summary>
        private class RecordingFpsEventContainer
        {
            private List<(float average, float onePercent, float zeroOnePercent)> ticks = new List<(float average, float onePercent, float zeroOnePercent)>();
            private FPSProfiler fpsProfiler;
            public SceneId sceneId;
            public World world;
            public float ticksPerSecond;

            private Timer timer;
            private bool isStarted;

            private void TickTimer(object a)
            {
                // Runs on a thread-pool thread, not on the Unity main thread.
                ticks.Add((fpsProfiler.AverageFPS, fpsProfiler.OnePercentFPS, fpsProfiler.Zero1PercentFps));
            }

            public void StartProfiler()
            {
                fpsProfiler = StudioRuntimeUnity.jalvorixProfiler.Subscribe<FPSProfiler>();
                // A due time of 0 fires the first tick at once. The period is truncated: 1000/60 =
                // 16.67 becomes 16 ms, a little over 60 ticks per second.
                timer = new Timer(TickTimer, null, 0, (int)(1000f / ticksPerSecond));
                isStarted = true;
            }

            public void StopProfiler()
            {
                // The isStarted flag turns a repeated stop, or a stop before start, into a no-op.
                if (isStarted)
                {
                    timer.DisposeAsync().AsTask().Wait(); // a tick in flight reads the profiler, let go of below
                    timer = null;
                    // The profiler is released only after disposal has been awaited, so no tick
                    // still reads it.
                    StudioRuntimeUnity.jalvorixProfiler.Unsubscribe(fpsProfiler);
                    fpsProfiler = null;
                    isStarted = false;
                }
            }

            /// <summary>
            /// Averages the per-tick snapshots rather than recomputing FPS: snapshots of 58 and 62
            /// give 60. With no ticks the result is 0.
            /// </summary>
            public float GetAverageFps() { return ticks.Count > 0 ? ticks.ConvertAll(x => x.average).Average() : 0; }
            public float GetOnePercentFps() { return ticks.Count > 0 ? ticks.ConvertAll(x => x.onePercent).Average() : 0; }
            public float GetZeroOnePercentFps() { return ticks.Count > 0 ? ticks.ConvertAll(x => x.zeroOnePercent).Average() : 0; }

            public int GetNumberOfTicks() { return ticks.Count; }
        }

        /// <summary>
        /// Lets the memory profiler collect its own samples between StartNewCollection and
        /// EndCollection instead of polling on a timer. The getters turn its byte figures into MB.
        /// </summary>
        private class RecordingRAMEventContainer
        {
            private TotalUsedMemoryProfiler ramProfiler;
            private SampleStatistics sampleStatistics;
            public SceneId sceneId;
            public World world;

            public void StartProfiler()
            {
                ramProfiler = StudioRuntimeUnity.jalvorixProfiler.Subscribe<TotalUsedMemoryProfiler>();
                sampleStatistics = ramProfiler.StartNewCollection();
            }

            public void StopProfiler()
            {
                // The null check turns a second stop into a no-op.
                if (ramProfiler != null)
                {
                    StudioRuntimeUnity.jalvorixProfiler.Unsubscribe(ramProfiler);
                    ramProfiler.EndCollection(sampleStatistics);
                    ramProfiler = null;
                }
            }

            /// <summary>
            /// If the collection never started or holds no samples, every getter below returns 0.
            /// </summary>
            private bool isEmpty => sampleStatistics == null || sampleStatistics.samples == 0;

            /// <summary>
            /// Divides by 1024*1024, so 2147483648 bytes gives 2048 MB.
            /// </summary>
            public float GetStartMB() { return isEmpty ? 0 : sampleStatistics.start / (1024f * 1024f); }
            public float GetEndMB() { return isEmpty ? 0 : sampleStatistics.end / (1024f * 1024f); }
            /// <summary>
            /// The average is divided in double and then narrowed to float.
            /// </summary>
            public float GetAverageMB() { return (float)(isEmpty ? 0 : sampleStatistics.avg / (1024d * 1024d)); }
            public float GetMinMB() { return isEmpty ? 0 : sampleStatistics.min / (1024f * 1024f); }
            public float GetMaxMB() { return isEmpty ? 0 : sampleStatistics.max / (1024f * 1024f); }
            public long GetNumberOfTicks() { return isEmpty ? 0 : sampleStatistics.samples; }
        }

        /// <summary>
        /// Samples one suit's rates on its own timer every 100 ms (10 ticks per second). The
        /// samples go into four accumulators, created fresh at each start.
        /// </summary>
        private class RecordingSmartsuitProStatisticEventContainer
        {
            public SceneId sceneId;
            public SmartsuitProLiveAction action;
            public float ticksPerSecond;

            private Timer timer;
            private SampleStatistics inputProcessRates;
            private SampleStatistics solverRates;
            private SampleStatisticsDouble hardwareRates;
            private SampleStatisticsDouble systemRates;

            public void StartProfiler()
            {
                inputProcessRates = new SampleStatistics();
                solverRates = new SampleStatistics();
                hardwareRates = new SampleStatisticsDouble();
                systemRates = new SampleStatisticsDouble();
                timer = new Timer(TickTimer, null, 0, (int)(1000f / ticksPerSecond));
            }

            private void TickTimer(object a)
            {
                inputProcessRates.Update(action.inputProcessRate.rate);
                solverRates.Update(action.solverRate.rate);
                // The hardware rate is the reciprocal of the average hardware step, so a step of
                // 0.01 gives 100. A step of zero or less records 0, which avoids dividing by zero.
                float hardwarerate = action.averageRealHardwareStep > 0 ? (1.0f / action.averageRealHardwareStep) : 0;
                hardwareRates.Update(hardwarerate);
                float systemRate = action.inputProcessRate.rate;
                systemRates.Update(systemRate);
            }

            public void StopProfiler()
            {
                // The ?. turns stopping twice, or stopping before start, into a no-op.
                timer?.DisposeAsync();
                timer = null;
            }

            /// <summary>
            /// Looks the device up at call time, so a device that can no longer be found reports
            /// false.
            /// </summary>
            public bool GetIsInBoostMode()
            {
                IJalvorixDevice device;
                if (InputDeviceUtilities.TryGetDevice(action, out device)) { return device.IsBoostModeEnabled; }
                return false;
            }

            /// <summary>
            /// Each empty check gives 0 for average, min and max when the sampler never started or
            /// took no samples.
            /// </summary>
            private bool isInputProcessRateEmpty => inputProcessRates == null || inputProcessRates.samples == 0;
            public double GetAverageInputProcessRate() { return isInputProcessRateEmpty ? 0 : inputProcessRates.avg; }
            public long GetMinInputProcessRate() { return isInputProcessRateEmpty ? 0 : inputProcessRates.min; }
            public long GetMaxInputProcessRate() { return isInputProcessRateEmpty ? 0 : inputProcessRates.max; }

            private bool isSolverRateEmpty => solverRates == null || solverRates.samples == 0;
            public double GetAverageSolverRate() { return isSolverRateEmpty ? 0 : solverRates.avg; }
            public long GetMinSolverRate() { return isSolverRateEmpty ? 0 : solverRates.min; }
            public long GetMaxSolverRate() { return isSolverRateEmpty ? 0 : solverRates.max; }

            private bool isHardwareRateEmpty => hardwareRates == null || hardwareRates.samples == 0;
            public double GetAverageHardwareRate() { return isHardwareRateEmpty ? 0 : hardwareRates.avg; }
            public double GetMinHardwareRate() { return isHardwareRateEmpty ? 0 : hardwareRates.min; }
            public double GetMaxHardwareRate() { return isHardwareRateEmpty ? 0 : hardwareRates.max; }

            private bool isSystemRateEmpty => systemRates == null || systemRates.samples == 0;
            public double GetAverageSystemRate() { return isSystemRateEmpty ? 0 : systemRates.avg; }
            public double GetMinSystemRate() { return isSystemRateEmpty ? 0 : systemRates.min; }
            public double GetMaxSystemRate() { return isSystemRateEmpty ? 0 : systemRates.max; }
        }
    }
}
