using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.Messages;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.CenterPanelView
{
    /// <summary>
    /// Shows its indicator while the loaded scene's locomotion post-process is done only in part: after the timeline
    /// post-processed an edited range, until a full pass over the clip (the timeline's PostProcessRequestMessage says which).
    /// </summary>
    public class LocomotionPostProcessProgressIndicator : MonoBehaviour
    {
        [SerializeField]
        private GameObject indicator;

        private StudioRuntimes.IStudioScene _scene;

        public bool IsPartiallyProcessed { get; private set; }

        public void SetOnSceneLoaded(StudioRuntimes.IStudioScene scene)
        {
            if (_scene != null)
                SetOnSceneUnloaded();

            _scene = scene;
            Messenger.Register<PostProcessRequestMessage>(this, message => SetPartiallyProcessed(!message.IsFull));
            SetPartiallyProcessed(false);
        }

        public void SetOnSceneUnloaded()
        {
            Messenger.Unregister<PostProcessRequestMessage>(this);
            _scene = null;
            SetPartiallyProcessed(false);
        }

        private void SetPartiallyProcessed(bool partiallyProcessed)
        {
            IsPartiallyProcessed = partiallyProcessed;
            if (indicator != null)
                indicator.SetActive(partiallyProcessed);
        }

        private void OnDestroy()
        {
            if (_scene != null)
                SetOnSceneUnloaded();
        }
    }
}
