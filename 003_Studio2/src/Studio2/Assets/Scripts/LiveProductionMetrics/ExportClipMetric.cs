/*
 * Measures one clip export and posts a single "exportclip_operation" analytics event with its
 * outcome. Initiate builds a private container that starts a stopwatch and subscribes to
 * application exit. Unless cross-scene exports are enabled, it also subscribes to scene close, and
 * either event turns into Cancelled. OnExportTaskInitiated splits the elapsed time into a
 * scheduling wait and the export proper. Whichever of Succeeded, Failed or Cancelled runs first
 * finalizes the container and posts; finalizing unsubscribes and gathers clip, actor and
 * device-layer counts from the World, and later outcome calls are ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Entities.Persistence;
using EntitiesExporters.Export;
using Jalvorix.Configuration;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public class ExportClipMetric : BaseOperationLiveProductionMetric
    {
        /// <summary>
        /// Event name and schema version passed to each PostSuccess, PostFailure or PostCancelled
        /// call.
        /// </summary>
        private const string EVENT_NAME = "exportclip_operation";
        private const int EVENT_VERSION = 2;

        private ExportEventContainer _exportEventContainer;

        /// <summary>
        /// Holds 0 until an outcome has been posted, then 1; it is an int so Interlocked.Exchange
        /// can flip it atomically.
        /// </summary>
        private int _hasEventBeenPosted;

        public ExportClipMetric(Dictionary<string, object> baseProperties) : base(baseProperties) { }

        /// <summary>
        /// Must be called before OnExportTaskInitiated or any outcome method, since they all use
        /// the container it creates. The Guid is a value type and is not checked.
        /// </summary>
        public void Initiate(SceneId sceneId, World world, Guid exportContextGuid, ExportTask[] exportOptions)
        {
            if (sceneId == null) throw new ArgumentNullException(nameof(sceneId));
            if (world == null) throw new ArgumentNullException(nameof(world));
            if (exportOptions == null) throw new ArgumentNullException(nameof(exportOptions));

            _exportEventContainer = new ExportEventContainer(sceneId, world, exportContextGuid, exportOptions, StudioRuntimeUnity_onSceneClosed, StudioRuntimeUnity_onApplicationExit);
        }

        public Task Succeeded()
        {
            // Exchange stores 1 and returns the previous value, so only the first outcome call
            // sees 0 and goes on. A scene close followed by a late Succeeded posts only the
            // cancellation. Later calls return a finished task without touching the container,
            // which the first call has set to null.
            if (Interlocked.Exchange(ref _hasEventBeenPosted, 1) == 1)
                return Task.FromResult(true);

            var props = _exportEventContainer.FinalizeEvent();
            _exportEventContainer = null;
            return PostSuccess(EVENT_NAME, EVENT_VERSION, props);
        }

        public Task Failed(Exception exception)
        {
            if (Interlocked.Exchange(ref _hasEventBeenPosted, 1) == 1)
                return Task.FromResult(true);

            var props = _exportEventContainer.FinalizeEvent();
            _exportEventContainer = null;

            return PostFailure(EVENT_NAME, EVENT_VERSION, exception, props);
        }

        public Task Cancelled(OperationCancelledReason reason)
        {
            if (Interlocked.Exchange(ref _hasEventBeenPosted, 1) == 1)
                return Task.FromResult(true);

            var props = _exportEventContainer.FinalizeEvent();
            _exportEventContainer = null;
            return PostCancelled(EVENT_NAME, EVENT_VERSION, reason, props);
        }

        /// <summary>
        /// Marks the end of the scheduling wait: the time so far is stored as waiting time and the
        /// stopwatch restarts to measure the export itself.
        /// </summary>
        public void OnExportTaskInitiated()
        {
            _exportEventContainer.CaptureWaitingTimeAndRestartWatch();;
        }

        /// <summary>
        /// Scene-close handler; EventHandler returns void, so the posting task is discarded.
        /// </summary>
        private void StudioRuntimeUnity_onSceneClosed(object sender, IStudioScene e)
        {
            _ = Cancelled(OperationCancelledReason.UserClosedScene);
        }

        /// <summary>
        /// Application-exit handler; the posting task is returned to whoever raises the exit event.
        /// </summary>
        private Task StudioRuntimeUnity_onApplicationExit(object arg1, EventArgs arg2)
        {
            return Cancelled(OperationCancelledReason.UserClosedApplication);
        }

        /// <summary>
        /// Holds the inputs and timing of one export run from Initiate until FinalizeEvent, and
        /// owns the event subscriptions made for it.
        /// </summary>
        private class ExportEventContainer
        {
            private readonly Stopwatch _stopWatch = new Stopwatch();
            private readonly SceneId _sceneId;
            private readonly World _world;
            private readonly Guid _exportContextGuid;
            private readonly ExportTask[] _exportTasks;
            private readonly Func<object, EventArgs, Task> _onApplicationExitCallback;
            private readonly EventHandler<IStudioScene> _onSceneClosedCallback;

            /// <summary>
            /// Set by CaptureWaitingTimeAndRestartWatch; decides how FinalizeEvent splits the
            /// stopwatch reading.
            /// </summary>
            private bool _hasLeftSchedulePhase;
            private TimeSpan _elapsedWaitingTime;

            public ExportEventContainer(SceneId scenedId, World world, Guid exportContextGuid, ExportTask[] exportOptions, EventHandler<IStudioScene> onSceneClosedCallback, Func<object, EventArgs, Task> onApplicationExitCallback)
            {
                this._sceneId = scenedId;
                this._world = world;
                this._exportContextGuid = exportContextGuid;
                this._exportTasks = exportOptions;
                this._stopWatch.Start();
                this._onApplicationExitCallback = onApplicationExitCallback;
                this._onSceneClosedCallback = onSceneClosedCallback;

                StudioRuntimeUnity.onApplicationExit += _onApplicationExitCallback;

                // Scene close cancels the export only when the cross-scene exports setting is
                // false, which is also the default when the setting is unset.
                if (!SettingsManager.Current.GetValue("FeatureFlags.UseCrossSceneExports", false))
                {
                    StudioRuntimeUnity.onSceneClosed += _onSceneClosedCallback;
                }
            }

            public void CaptureWaitingTimeAndRestartWatch()
            {
                // Each call replaces the waiting time with the time since construction or since
                // the previous restart.
                _elapsedWaitingTime = _stopWatch.Elapsed;

                _stopWatch.Restart();
                _hasLeftSchedulePhase = true;
            }

            public Dictionary<string, object> FinalizeEvent()
            {
                // Removes the handlers added in the constructor; the same setting is read again so
                // that the scene-close removal mirrors the subscription.
                StudioRuntimeUnity.onApplicationExit -= _onApplicationExitCallback;

                if (!SettingsManager.Current.GetValue("FeatureFlags.UseCrossSceneExports", false))
                {
                    StudioRuntimeUnity.onSceneClosed -= _onSceneClosedCallback;
                }
                _stopWatch.Stop();

                // Example: 300 ms of waiting, then 1200 ms of export, gives time_ms 1200,
                // scheduletime_ms 300 and totaltime_ms 1500. If the export never left scheduling,
                // 500 ms elapsed gives time_ms 0, scheduletime_ms 500 and totaltime_ms 500.
                var timeMs = _hasLeftSchedulePhase ? _stopWatch.Elapsed.TotalMilliseconds : 0;
                var timeWaitingMs = _hasLeftSchedulePhase ? _elapsedWaitingTime.TotalMilliseconds : _stopWatch.Elapsed.TotalMilliseconds;

                var props = new Dictionary<string, object>()
                {
                    { "time_ms", timeMs},
                    { "scheduletime_ms", timeWaitingMs},
                    { "totaltime_ms", (timeMs + timeWaitingMs) },
                    { "scene_id", _sceneId },
                    { "context_id", _exportContextGuid },
                    { "no_clips", GetNumberOfExportedClips() },
                    { "no_actors", GetNumberOfExportedActors() },
                    { "no_suits", GetNumberOfExportedSmartSuitPro() },
                    { "no_gloves", GetNumberOfExportedSmartGloves() },
                    { "no_faces", GetNumberOfExportedFace() },
                    { "total_clip_length_s", GetTotalExportedClipLength() },
                    { "clip_ids", AggregateClipIds(GetExportedClipIds()) },
                };
                return props;
            }

            /// <summary>
            /// Each id is followed by a comma and a space, so "a" and "b" give "a, b, " and no ids
            /// give an empty string.
            /// </summary>
            private static string AggregateClipIds(IEnumerable<string> clipIds)
            {
                var builder = new StringBuilder();
                foreach (var clipId in clipIds)
                {
                    builder.Append(clipId).Append(',').Append(' ');
                }

                return builder.ToString();
            }

            /// <summary>
            /// Sums ClipGuidsToExport lengths over all tasks; a guid listed in two tasks counts
            /// twice.
            /// </summary>
            private int GetNumberOfExportedClips()
            {
                return _exportTasks.Aggregate(0, (s, option) => s + option.ClipGuidsToExport.Length);
            }

            /// <summary>
            /// Counts distinct main-target component guids over every clip of every exported clip
            /// player and skips targets that are not valid. Two clips on actor A and one on actor B
            /// give 2.
            /// </summary>
            private int GetNumberOfExportedActors()
            {
                var set = new HashSet<Guid>();
                foreach (var option in _exportTasks)
                {
                    foreach (var clipGuid in option.ClipGuidsToExport)
                    {
                        foreach (var clip in _world.GetClipPlayerByID(clipGuid).GetClips())
                        {
                            if (clip.mainTarget.IsValid)
                            {
                                set.Add(clip.mainTarget.component.guid);
                            }
                        }
                    }
                }
                return set.Count;
            }

            /// <summary>
            /// Counts layers, not clips, that carry at least one SmartsuitProConstraint; a layer
            /// with several such constraints still adds one. The glove and face counters below
            /// follow the same pattern with their own constraint types.
            /// </summary>
            private int GetNumberOfExportedSmartSuitPro()
            {
                var result = 0;
                foreach (var option in _exportTasks)
                {
                    foreach (var clipGuid in option.ClipGuidsToExport)
                    {
                        foreach (var clip in _world.GetClipPlayerByID(clipGuid).GetClips())
                        {
                            foreach (var l in clip.GetLayers())
                            {
                                if (l.GetConstraints<Entities.Animation.Constraints.SmartsuitProConstraint>().Length > 0)
                                {
                                    result++;
                                }
                            }
                        }
                    }
                }

                return result;
            }

            private int GetNumberOfExportedSmartGloves()
            {
                var result = 0;
                foreach (var option in _exportTasks)
                {
                    foreach (var clipGuid in option.ClipGuidsToExport)
                    {
                        foreach (var clip in _world.GetClipPlayerByID(clipGuid).GetClips())
                        {
                            foreach (var l in clip.GetLayers())
                            {
                                if (l.GetConstraints<Entities.Animation.Constraints.SmartglovesConstraint>().Length > 0)
                                {
                                    result++;
                                }
                            }
                        }
                    }
                }

                return result;
            }

            private int GetNumberOfExportedFace()
            {
                var result = 0;
                foreach (var option in _exportTasks)
                {
                    foreach (var clipGuid in option.ClipGuidsToExport)
                    {
                        foreach (var clip in _world.GetClipPlayerByID(clipGuid).GetClips())
                        {
                            foreach (var l in clip.GetLayers())
                            {
                                if (l.GetConstraints<Entities.Animation.Constraints.FaceCaptureConstraint>().Length > 0)
                                {
                                    result++;
                                }
                            }
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Adds the GetDuration of every listed clip player across all tasks, starting from 0,
            /// so no tasks or no clips give 0.
            /// </summary>
            private float GetTotalExportedClipLength()
            {
                return _exportTasks.Aggregate(0f, (s, option) => s + option.ClipGuidsToExport.Aggregate(0f, (h, clipGuid) => h + _world.GetClipPlayerByID(clipGuid).GetDuration()));
            }

            /// <summary>
            /// One list is the seed and is passed through both Aggregate calls, so the ids come out
            /// flattened in task order, then in clip order within each task.
            /// </summary>
            private IEnumerable<string> GetExportedClipIds()
            {
                return _exportTasks.Aggregate(new List<string>(), (list, option) => option.ClipGuidsToExport.Aggregate(list, (l, clip) =>
                {
                    l.Add(clip.ToString());
                    return l;
                }));
            }
        }
    }
}
