/*
 * Wraps one details content block with its stored expand or collapse state, its recording-time
 * visibility and its onboarding box, and passes refresh calls from the panel on to the content.
 */
using System;
using Assets.Studio2.Scripts.UI.Elements;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails
{
    public class SceneSelectionDetailsPanelSection : SerializedPropertyBase
    {
        [SerializeField] private DetailsPanelSectionContentBase _sectionContent;
        [SerializeField] private OnboardingInfoBox _onboardingInfoBox;

        public event EventHandler onSectionCollapsedStateChanged;
        
        private bool _isRecording;
        
        protected override void Awake()
        {
            base.Awake();
            _onboardingInfoBox.Initialize(_sectionContent.OnboardingSection);
        }

        public void UpdateSection()
        {
            _sectionContent.UpdateContent();
            RaiseOnValueChanged();
        }

        public void SetIsRecording(bool isRecording)
        {
            _isRecording = isRecording;
            RaiseOnValueChanged();
        }

        public void SetSectionExpanded(bool expanded)
        {
            // The state is stored in player prefs keyed by the content's CollapsibleSection, so
            // any sections sharing a key share one state.
            StudioRuntimeUnity.playerPrefs.SetCollapsibleSectionState(_sectionContent.CollapsibleSection, expanded);
            onSectionCollapsedStateChanged?.Invoke(this, EventArgs.Empty);
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Needs content. While recording it also needs ShowDuringRecording: a transform section
        /// reports false, so it hides while recording even with a selection.
        /// </summary>
        public bool IsSectionVisible => _sectionContent.HasContent && (!_isRecording || _sectionContent.ShowDuringRecording);
        /// <summary>
        /// Defaults to expanded when nothing is stored.
        /// </summary>
        public bool IsSectionExpanded => StudioRuntimeUnity.playerPrefs.GetCollapsibleSectionState(_sectionContent.CollapsibleSection, true);
        public string SectionTitle => _sectionContent.SectionTitle;

        public void ToggleSectionExpanded()
        {
            SetSectionExpanded(!IsSectionExpanded);
        }
    }
}
