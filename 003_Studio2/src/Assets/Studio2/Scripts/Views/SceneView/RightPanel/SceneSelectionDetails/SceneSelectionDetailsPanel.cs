/*
 * Drives the scene details panel. It listens to ScenePresenter for selection, clip, motion,
 * device, pairing, retargeting and outliner changes, plus the recording flag. Depending on the
 * event, it either rebuilds every section or just raises the value-changed notification so bound
 * UI re-reads its properties. It keeps two pieces of state, the selected outliner item and the
 * active clip, and displays the selected item first, falling back to the clip. Header, info and
 * empty-state text are computed on read from that state and from the sections' visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.UIComponents;
using Assets.Studio2.Scripts.UIComponents.Elements;
using EntityTypes;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.Elements;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails
{
    public class SceneSelectionDetailsPanel : SerializedPropertyBase
    {
        /// <summary>
        /// Each entry wraps one content block; visibility and expand-state summaries are aggregated
        /// over this list.
        /// </summary>
        [SerializeField] private List<SceneSelectionDetailsPanelSection> _sections;

        /// <summary>
        /// Kept so its onValueUpdated handler can be removed when the selection moves on.
        /// </summary>
        private ISceneOutlinerItem _selectedSceneElement;
        /// <summary>
        /// Set only from onActiveClipChanged, and used as the display fallback when nothing is
        /// selected.
        /// </summary>
        private UIClip _activeClip;

        protected override void Awake()
        {
            base.Awake();
            ScenePresenter.instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onActiveMotionChanged += ScenePresenter_onActiveMotionChanged;
            ScenePresenter.instance.onInputDeviceStateChanged += ScenePresenter_onInputDeviceStateChanged;
            ScenePresenter.instance.onActorRetargetingChanged += ScenePresenter_onActorRetargetingChanged;
            ScenePresenter.instance.onActorPairingChanged += ScenePresenter_onActorPairingChanged;
            ScenePresenter.instance.onClipMotionTargetActorChanged += ScenePresenter_onClipMotionTargetActorChanged;
            ScenePresenter.instance.onSceneOutlinerItemAdded += ScenePresenter_onSceneOutlinerItemAdded;
            ScenePresenter.instance.onSceneOutlinerItemRemoved += ScenePresenter_onSceneOutlinerItemRemoved;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged += IsRecording_onValueChanged;

            foreach (SceneSelectionDetailsPanelSection section in _sections)
            {
                section.onSectionCollapsedStateChanged += Section_onSectionCollapsedStateChanged;
            }
        }

        private void OnDestroy()
        {
            ScenePresenter.instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
            ScenePresenter.instance.onActorRetargetingChanged -= ScenePresenter_onActorRetargetingChanged;
            ScenePresenter.instance.onActorPairingChanged -= ScenePresenter_onActorPairingChanged;
            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onActiveMotionChanged -= ScenePresenter_onActiveMotionChanged;
            ScenePresenter.instance.onInputDeviceStateChanged -= ScenePresenter_onInputDeviceStateChanged;
            ScenePresenter.instance.onClipMotionTargetActorChanged -= ScenePresenter_onClipMotionTargetActorChanged;
            ScenePresenter.instance.onSceneOutlinerItemAdded -= ScenePresenter_onSceneOutlinerItemAdded;
            ScenePresenter.instance.onSceneOutlinerItemRemoved -= ScenePresenter_onSceneOutlinerItemRemoved;
            StudioUIManager.uiContextManager.IsRecording.onValueChanged -= IsRecording_onValueChanged;

            foreach (SceneSelectionDetailsPanelSection section in _sections)
            {
                section.onSectionCollapsedStateChanged -= Section_onSectionCollapsedStateChanged;
            }
        }

        private void IsRecording_onValueChanged(object sender, bool isRecording)
        {
            foreach (var section in _sections)
            {
                // Each section combines this flag with its content's ShowDuringRecording to decide
                // visibility.
                section.SetIsRecording(isRecording);
            }

            RaiseOnValueChanged();
        }

        private void ScenePresenter_onSelectedSceneItemChanged(object sender, SelectedSceneItemChangedEventArgs e)
        {
            // Move the value-updated subscription to the new item so only edits to the current
            // selection refresh the panel.
            if (_selectedSceneElement != null)
            {
                _selectedSceneElement.onValueUpdated -= SelectedSceneElement_OnValueUpdated;
            }

            _selectedSceneElement = e.NewSelectedItem;

            if (_selectedSceneElement != null)
            {
                _selectedSceneElement.onValueUpdated += SelectedSceneElement_OnValueUpdated;
            }

            // A selection change rebuilds every section's content, not just the header.
            UpdateAvailableSections();
        }

        private void SelectedSceneElement_OnValueUpdated(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }

        private void ScenePresenter_onActorRetargetingChanged(object sender, ActorRetargetingChangedEventArgs e)
        {
            UpdateAvailableSections();
        }

        private void ScenePresenter_onActorPairingChanged(object sender, LiveInputPairArgs e)
        {
            UpdateAvailableSections();
        }

        private void ScenePresenter_onClipMotionTargetActorChanged(object sender, ClipMotionTargetActorChangedEventArgs e)
        {
            // Target-actor and outliner add or remove events only re-raise the notification.
            // Sections are not rebuilt for them, so they keep what the last
            // UpdateAvailableSections loaded.
            RaiseOnValueChanged();
        }

        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs e)
        {
            // Stored before the refresh so the header properties, read after the notification,
            // already fall back to the new clip.
            _activeClip = e.ActiveUIClip;

            UpdateAvailableSections();
        }

        private void ScenePresenter_onActiveMotionChanged(object sender, ActiveMotionChangedEventArgs e)
        {
            UpdateAvailableSections();
        }

        private void ScenePresenter_onInputDeviceStateChanged(object sender, UIInputDeviceBase e)
        {
            // The refresh is posted to the main thread because section updates touch Unity
            // components.
            AsyncThread.RunOnMainThread(() =>
            {
                UpdateAvailableSections();
            });
        }

        private void ScenePresenter_onSceneOutlinerItemRemoved(object sender, ISceneOutlinerItem e)
        {
            RaiseOnValueChanged();
        }

        private void ScenePresenter_onSceneOutlinerItemAdded(object sender, ISceneOutlinerItem e)
        {
            RaiseOnValueChanged();
        }

        private void Section_onSectionCollapsedStateChanged(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }

        private void UpdateAvailableSections()
        {
            foreach (var section in _sections)
            {
                section.UpdateSection();
            }
            RaiseOnValueChanged();
        }

        /// <summary>
        /// The selection wins over the active clip. For example, with a clip active and an actor
        /// selected, the actor's name, icon and info text are shown. Returns null only when neither
        /// exists.
        /// </summary>
        private ISceneOutlinerItem GetSceneElementToDisplay()
        {
            if (_selectedSceneElement != null)
            {
                return _selectedSceneElement;
            }

            if (_activeClip != null)
            {
                return _activeClip;
            }

            return null;
        }

        public bool HasSelection => GetSceneElementToDisplay() != null;
        /// <summary>
        /// Info text that is only whitespace counts as none.
        /// </summary>
        public bool HasSelectionInfoText => !string.IsNullOrWhiteSpace(SelectedObjectInfoText);

        public bool ShowInfoTextDividerLine => HasSelectionInfoText && HasContent;

        /// <summary>
        /// True when at least one section has content and is allowed in the current recording
        /// state.
        /// </summary>
        public bool HasContent => _sections.Where(x => x.IsSectionVisible).Count() > 0;

        public bool HasSelectionAnyContent => HasSelectionInfoText || HasContent;

        public bool ShowEmptyStateText => !string.IsNullOrWhiteSpace(EmptyStateText);

        /// <summary>
        /// With an empty list, both this and AreAllSectionsExpanded are true, because All returns
        /// true for no elements.
        /// </summary>
        public bool AreAllSectionsCollapsed => _sections.All(x => !x.IsSectionExpanded);

        public bool AreAllSectionsExpanded => _sections.All(x => x.IsSectionExpanded);

        public string SelectedObjectName => GetSceneElementToDisplay()?.Name;

        public string SelectedObjectInfoText => GetSceneElementToDisplay()?.GetInfoText();

        /// <summary>
        /// Gives one message when nothing is selected or active, and another when the item has
        /// neither info text nor visible sections. Otherwise it returns null, which turns
        /// ShowEmptyStateText off.
        /// </summary>
        public string EmptyStateText
        {
            get
            {
                if (!HasSelection)
                    return "No scene element selected";

                if (!HasSelectionAnyContent)
                    return "No details available for selected scene element";

                return null;
            }
        }

        public Sprite SelectedObjectIcon => GetSceneElementToDisplay()?.Icon;

        /// <summary>
        /// Each SetSectionExpanded stores the state and fires onSectionCollapsedStateChanged, so
        /// this raises one panel notification per section.
        /// </summary>
        public void ExpandAllSections()
        {
            foreach (var section in _sections)
            {
                section.SetSectionExpanded(true);
            }
        }

        public void CollapseAllSections()
        {
            foreach (var section in _sections)
            {
                section.SetSectionExpanded(false);
            }
        }
    }
}
