/*
 * Times an open-scene operation and posts one success, failure or cancellation event with the
 * result. Initiate creates a container that starts a stopwatch and subscribes to application exit.
 * Exactly one of Succeeded, Failed or Cancelled then follows. Each of them finalizes the
 * container, which stops the clock and unsubscribes, and then clears it. Closing the application
 * mid-operation goes through the exit handler into Cancelled. On success the event carries scene
 * counts; on failure or cancellation it carries only the elapsed time and the requested scene id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Entities.Animation.ClipPlayer;
using GarmeDor.models.ValueObjects;
using StudioRuntimes;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public class OpenSceneMetric : BaseOperationLiveProductionMetric
    {
        private const string EVENT_NAME = "openscene_operation";
        private const int EVENT_VERSION = 1;

        private OpenSceneEventContainer openSceneEventContainer;

        public OpenSceneMetric(Dictionary<string, object> baseProperties) : base(baseProperties) { }

        /// <summary>
        /// The method group becomes one delegate that the container keeps, so the same instance it
        /// adds to the exit event is later removed from it.
        /// </summary>
        public void Initiate(SceneId sceneId) { openSceneEventContainer = new OpenSceneEventContainer(sceneId, StudioRuntimeUnity_onApplicationExit); }

        public Task Succeeded(IStudioScene scene)
        {
            var refinedProperties = openSceneEventContainer.FinalizeEvent(scene);
            // With the container cleared, a second outcome call for the same operation
            // dereferences null instead of posting twice.
            openSceneEventContainer = null;
            return PostSuccess(EVENT_NAME, EVENT_VERSION, refinedProperties);
        }

        public Task Failed(Exception exception)
        {
            var refinedProperties = openSceneEventContainer.FinalizeEvent();
            openSceneEventContainer = null;
            return PostFailure(EVENT_NAME, EVENT_VERSION, exception, refinedProperties);
        }

        public Task Cancelled(OperationCancelledReason reason)
        {
            var refinedProperties = openSceneEventContainer.FinalizeEvent();
            openSceneEventContainer = null;
            return PostCancelled(EVENT_NAME, EVENT_VERSION, reason, refinedProperties);
        }

        /// <summary>
        /// Hands Cancelled's posting task back to whoever raises the exit event.
        /// </summary>
        private Task StudioRuntimeUnity_onApplicationExit(object arg1, EventArgs arg2) { return Cancelled(OperationCancelledReason.UserClosedApplication); }

        private class OpenSceneEventContainer
        {
            private readonly SceneId _sceneId;
            private readonly Func<object, EventArgs, Task> _onApplicationExitCallback;
            private readonly Stopwatch _stopWatch = new();

            public OpenSceneEventContainer(SceneId sceneId, Func<object, EventArgs, Task> onApplicationExitCallback)
            {
                _sceneId = sceneId;
                _onApplicationExitCallback = onApplicationExitCallback;
                StudioRuntimeUnity.onApplicationExit += _onApplicationExitCallback;
                _stopWatch.Start();
            }

            /// <summary>
            /// Success variant: adds counts taken from the loaded scene. total_clip_length_s sums
            /// each clip's duration, so clips of 2.5 and 4 give 6.5.
            /// </summary>
            public Dictionary<string, object> FinalizeEvent(IStudioScene scene)
            {
                _stopWatch.Stop();
                StudioRuntimeUnity.onApplicationExit -= _onApplicationExitCallback;

                return new Dictionary<string, object>
                {
                    {"time_ms", _stopWatch.Elapsed.TotalMilliseconds},
                    {"scene_id", scene.sceneId},
                    {"no_entities", scene.world.RootEntities.Count},
                    {"no_clips", scene.world.animation.sceneAnimationClips.Count},
                    {"no_actions", scene.world.animation.sceneLiveActions.Count},
                    {"total_clip_length_s", scene.world.animation.sceneAnimationClips.Aggregate(0f, (t, x) => t + x.GetDuration())}
                };
            }

            /// <summary>
            /// Used when no scene is available, so it reports the scene id given to Initiate
            /// instead of reading a scene.
            /// </summary>
            public Dictionary<string, object> FinalizeEvent()
            {
                _stopWatch.Stop();
                StudioRuntimeUnity.onApplicationExit -= _onApplicationExitCallback;

                return new Dictionary<string, object>
                {
                    {"time_ms", _stopWatch.Elapsed.TotalMilliseconds},
                    {"scene_id", _sceneId}
                };
            }
        }
    }
}
