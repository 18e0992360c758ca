/*
 * View state for the tags section: one flag for whether the tag list is expanded and one for the
 * add-tag panel, each change notifying bound views.
 */
using Assets.Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI
{
    public class TagsSubPanel : SerializedPropertyBase
    {
        public bool IsTagsExpanded { get; private set; }
        public void ToggleTagsExpanded()
        {
            IsTagsExpanded = !IsTagsExpanded;
            RaiseOnValueChanged();
        }

        public bool ShowAddTagPanel { get; private set; }

        public void ToggleAddTagPanel()
        {
            ShowAddTagPanel = !ShowAddTagPanel;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Sets the flag directly rather than flipping it, and notifies views even when the value
        /// does not change.
        /// </summary>
        public void SetAddTagPanelVisibility(bool visibility)
        {
            ShowAddTagPanel = visibility;
            RaiseOnValueChanged();
        }
    }
}
