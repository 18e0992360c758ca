/*
 * A list entry view for one LiveStreamingItem that exposes its icon, name, forwarding-target text
 * and whether it is the last sibling under its parent transform. On start it subscribes to the add
 * and remove events of the shared liveForwardItems collection and reads the forwarding text once,
 * and on destroy it unsubscribes. Each add or remove starts a coroutine that waits one frame,
 * recomputes IsLastElement and raises value changed so the bound UI refreshes.
 */
using Assets.Studio2.Scripts.Views.UI.LiveStreamingView;
using Studio.LiveStreamFrames.Structs;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.LiveStreamingView.UI
{
    public class LiveStreamingCenterPanelEntry : DataViewEntryWithProperty<LiveStreamingItem>
    {
        #region Public Properties
        /// <summary>
        /// The default sprite is used only when the plugin lookup for the item's target returns
        /// null.
        /// </summary>
        public Sprite TargetSprite => StudioIconManager.Config.liveStreamingIcons.livestreamingPlugins[value.target] ?? StudioIconManager.Config.defaultSprite;
        protected override string ViewName => value.name;
        public string EntryName => value.name;
        /// <summary>
        /// Starts true and keeps that value until the first add or remove event triggers a check.
        /// </summary>
        public bool IsLastElement { get; private set; } = true;
        public string LiveForwardingTargets { get; private set; } = "";
        #endregion

        #region DataViewEntry
        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            StudioUIManager.config.liveForwardItems.onObjectAdded += LiveForwardItems_onObjectAdded;
            StudioUIManager.config.liveForwardItems.onObjectRemoved += LiveForwardItems_onObjectRemoved;

            // Read only here at start; the add and remove handlers below update IsLastElement but
            // not this text.
            LiveForwardingTargets = StudioUIManager.config.GetTextForLiveStreamingItem(value);
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            StudioUIManager.config.liveForwardItems.onObjectAdded -= LiveForwardItems_onObjectAdded;
            StudioUIManager.config.liveForwardItems.onObjectRemoved -= LiveForwardItems_onObjectRemoved;
        }

        private void LiveForwardItems_onObjectAdded(object sender, object e)
        {
            //The outline container's SetActive State isn't updated 
            //instantly when a forwarding is added or removed
            //ForceUpdateCanvases does not help.
            //That is why we wait until the next frame and then update
            //the outline container's SetActive State
            CheckLastElementWithOneFrameDelay();
        }

        private void LiveForwardItems_onObjectRemoved(object sender, object e)
        {
            CheckLastElementWithOneFrameDelay();
        }

        private void CheckLastElementWithOneFrameDelay()
        {
            // Unity cannot start a coroutine on an inactive GameObject, so hidden entries skip the
            // check.
            if(gameObject.activeInHierarchy)
                StartCoroutine(CheckElementCoroutine());
        }

        private IEnumerator CheckElementCoroutine()
        {
            // Returning null resumes the coroutine on the next frame, after the sibling order has
            // settled.
            yield return null;
            IsLastElement = CheckIfLastElement();
            RaiseOnValueChanged();
        }

        private bool CheckIfLastElement()
        {
            // Requires a parent transform; the entry is last when it is the parent's final child.
            int lastChildId = transform.parent.childCount - 1;
            Transform lastChild = transform.parent.GetChild(lastChildId);

            if (transform == lastChild)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
