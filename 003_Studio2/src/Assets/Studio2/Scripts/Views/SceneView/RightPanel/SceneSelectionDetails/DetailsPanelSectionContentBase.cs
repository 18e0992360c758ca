/*
 * Defines what every details-panel content block must supply: a section identity used for collapse
 * state and onboarding, whether it stays visible while recording, whether it currently has
 * anything to show, and a refresh call.
 */
using Assets.Studio2.Scripts.UIComponents;
using Assets.Studio2.Scripts.UIComponents.Elements;
using StudioRuntimes.JalvorixDevices;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using Entities;
using Entities.Extensions;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails
{
    public abstract class DetailsPanelSectionContentBase : SerializedPropertyBase
    {
        /// <summary>
        /// The title defaults to the description of the CollapsibleSection value, and subclasses
        /// may override it.
        /// </summary>
        public virtual string SectionTitle => CollapsibleSection.GetDescription();

        public abstract CollapsibleSections CollapsibleSection { get; }
        public abstract OnboardingSection OnboardingSection { get; }
        public abstract bool ShowDuringRecording { get; }
        public abstract bool HasContent { get; }
        public abstract void UpdateContent();
    }
}
