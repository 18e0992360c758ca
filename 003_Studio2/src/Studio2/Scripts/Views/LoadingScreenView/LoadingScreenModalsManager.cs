/*
 * Narrows the progress tasks from both APIs to those listed for this manager's canvas group and
 * shows them as entries. It adds one to the UI context's visible-loader count for each tracked
 * task and removes one when that task goes.
 */
using System.Collections.Generic;
using StudioRuntimes;
using Entities.Abstractions.Generics;
namespace Studio2.Scripts.Views.LoadingScreenView
{
    public class LoadingScreenModalsManager : LoadingScreenModalsManagerBase
    {
        private List<StudioRuntimeTaskId> _messageListToIntercept = new List<StudioRuntimeTaskId>();
        private readonly EventList<StudioRuntimeTask> _relevantProgressors = new EventList<StudioRuntimeTask>();

        protected override void Awake()
        {
            base.Awake();
            SetDataSource(_relevantProgressors);
            // canvasValue must be a key of messagesPerScene, Dashboard or Scene; for any other
            // value the dictionary indexer throws KeyNotFoundException.
            _messageListToIntercept = messagesPerScene[canvasValue];
        }

        protected override void Progressors_onItemAdded(object sender, StudioRuntimeTask e) 
        {
            if (_messageListToIntercept.Contains(e.StudioRuntimeTaskId))
            {
                _relevantProgressors.Add(e);
                StudioUIManager.uiContextManager.UpdateNumberOfCurrentlyVisibleLoaders(1);
            }
        }

        protected override void Progressors_onItemRemoved(object sender, StudioRuntimeTask e)
        {
            // Decrements only for tasks that were counted on add, so removals of untracked tasks
            // leave the loader count unchanged.
            if (_relevantProgressors.Contains(e))
            {
                _relevantProgressors.Remove(e);
                StudioUIManager.uiContextManager.UpdateNumberOfCurrentlyVisibleLoaders(-1);
            }
        }
    }
}
