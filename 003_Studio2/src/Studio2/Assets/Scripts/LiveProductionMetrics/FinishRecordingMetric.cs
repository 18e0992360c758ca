/*
 * Times the finishing of a recording and posts one "finishrecording_operation" event with its
 * outcome. Initiate creates a container that starts a stopwatch and subscribes to scene close and
 * application exit, and both lead to Cancelled. Succeeded finalizes with the recorded clip player
 * and adds actor, device-layer, length and id figures. Failed and Cancelled send only elapsed time
 * and scene id. Each outcome call consumes the container, so Initiate must precede it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public class FinishRecordingMetric : BaseOperationLiveProductionMetric
    {
        private const string EVENT_NAME = "finishrecording_operation";
        private const int EVENT_VERSION = 1;

        private FinishRecordingContainer finishRecordingContainer;

        public FinishRecordingMetric(Dictionary<string, object> baseProperties)
            : base(baseProperties) { }

        public void Initiate(SceneId sceneId)
        {
            finishRecordingContainer = new FinishRecordingContainer(sceneId, StudioRuntimeUnity_onSceneClosed, StudioRuntimeUnity_onApplicationExit);
        }

        /// <summary>
        /// Every clip figure in the event is read from this clip player, so it must be the finished
        /// recording and not null.
        /// </summary>
        public Task Succeeded(IClipPlayer recordedClip)
        {
            var props = finishRecordingContainer.FinalizeEvent(recordedClip);
            finishRecordingContainer = null;
            return PostSuccess(EVENT_NAME, EVENT_VERSION, props);
        }

        public Task Failed(Exception exception)
        {
            var props = finishRecordingContainer.FinalizeEvent();
            finishRecordingContainer = null;
            return PostFailure(EVENT_NAME, EVENT_VERSION, exception, props);
        }

        public Task Cancelled(OperationCancelledReason reason)
        {
            var props = finishRecordingContainer.FinalizeEvent();
            finishRecordingContainer = null;
            return PostCancelled(EVENT_NAME, EVENT_VERSION, reason, props);
        }

        /// <summary>
        /// Closing the scene during finishing counts as a user cancellation; the task is discarded
        /// because the handler returns void.
        /// </summary>
        private void StudioRuntimeUnity_onSceneClosed(object sender, IStudioScene e)
        {
            _ = Cancelled(OperationCancelledReason.UserClosedScene);
        }

        /// <summary>
        /// The posting task is returned to the invoker of the exit event.
        /// </summary>
        private Task StudioRuntimeUnity_onApplicationExit(object arg1, EventArgs arg2)
        {
            return Cancelled(OperationCancelledReason.UserClosedApplication);
        }

        /// <summary>
        /// Owns the stopwatch and the event subscriptions for one finish-recording run. Both
        /// FinalizeEvent overloads stop the timer and remove the handlers before building
        /// properties.
        /// </summary>
        private class FinishRecordingContainer
        {
            private readonly Stopwatch _stopWatch = new Stopwatch();
            private readonly SceneId _sceneId;
            private readonly EventHandler<IStudioScene> _onSceneClosedCallback;
            private readonly Func<object, EventArgs, Task> _onApplicationExitCallback;

            public FinishRecordingContainer(SceneId sceneId, EventHandler<IStudioScene> onSceneClosedCallback, Func<object, EventArgs, Task> onApplicationExitCallback)
            {
                this._sceneId = sceneId;
                this._onSceneClosedCallback = onSceneClosedCallback;
                this._onApplicationExitCallback = onApplicationExitCallback;
                // Timing starts at construction, so time_ms covers the span from Initiate up to
                // the outcome call.
                this._stopWatch.Start();

                StudioRuntimeUnity.onApplicationExit += _onApplicationExitCallback;
                StudioRuntimeUnity.onSceneClosed += _onSceneClosedCallback;
            }

            public Dictionary<string, object> FinalizeEvent(IClipPlayer recordedClip)
            {
                // Stopping first keeps the property gathering below out of time_ms.
                _stopWatch.Stop();

                StudioRuntimeUnity.onApplicationExit -= _onApplicationExitCallback;
                StudioRuntimeUnity.onSceneClosed -= _onSceneClosedCallback;

                var props = new Dictionary<string, object>()
                {
                    { "time_ms", _stopWatch.Elapsed.TotalMilliseconds },
                    { "no_actors", GetNumberOfActors(recordedClip) },
                    { "no_suits", GetNumberOfSmartSuitPro(recordedClip) },
                    { "no_gloves", GetNumberOfSmartGloves(recordedClip) },
                    { "no_faces", GetNumberOfFace(recordedClip) },
                    { "total_clip_length", recordedClip.GetDuration() },
                    { "clip_id", recordedClip.guid.ToString() },
                    { "scene_id", _sceneId }
                };
                return props;
            }

            /// <summary>
            /// Used for failure and cancellation, where there is no recorded clip, so only elapsed
            /// time and scene id are sent.
            /// </summary>
            public Dictionary<string, object> FinalizeEvent()
            {
                _stopWatch.Stop();

                StudioRuntimeUnity.onApplicationExit -= _onApplicationExitCallback;
                StudioRuntimeUnity.onSceneClosed -= _onSceneClosedCallback;

                var props = new Dictionary<string, object>()
                {
                    { "time_ms", _stopWatch.Elapsed.TotalMilliseconds },
                    { "scene_id", _sceneId }
                };
                return props;
            }

            /// <summary>
            /// Counts distinct main-target component guids across the clips, so several clips on
            /// one actor add one.
            /// </summary>
            private int GetNumberOfActors(IClipPlayer clipPlayer)
            {
                var set = new HashSet<Guid>();
                foreach (var clip in clipPlayer.GetClips())
                {
                    set.Add(clip.mainTarget.component.guid);
                }

                return set.Count;
            }

            /// <summary>
            /// Counts layers carrying at least one FaceCaptureConstraint; the glove and suit
            /// counters use the same loop with their own constraint types.
            /// </summary>
            private int GetNumberOfFace(IClipPlayer clipPlayer)
            {
                var result = 0;
                foreach (var clip in clipPlayer.GetClips())
                {
                    foreach (var l in clip.GetLayers())
                    {
                        if (l.GetConstraints<Entities.Animation.Constraints.FaceCaptureConstraint>().Length > 0)
                        {
                            result++;
                        }
                    }
                }

                return result;
            }

            private int GetNumberOfSmartGloves(IClipPlayer clipPlayer)
            {
                var result = 0;
                foreach (var clip in clipPlayer.GetClips())
                {
                    foreach (var l in clip.GetLayers())
                    {
                        if (l.GetConstraints<Entities.Animation.Constraints.SmartglovesConstraint>().Length > 0)
                        {
                            result++;
                        }
                    }
                }

                return result;
            }

            private int GetNumberOfSmartSuitPro(IClipPlayer clipPlayer)
            {
                var result = 0;
                foreach (var clip in clipPlayer.GetClips())
                {
                    foreach (var l in clip.GetLayers())
                    {
                        if (l.GetConstraints<Entities.Animation.Constraints.SmartsuitProConstraint>().Length > 0)
                        {
                            result++;
                        }
                    }
                }

                return result;
            }
        }
    }
}
