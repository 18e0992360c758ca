/*
 * Tracks which onboarding sections the user has dismissed and decides whether a section is shown,
 * combining that list with the global onboarding setting in player prefs. Hiding a section saves
 * player prefs. A reset clears the list, can save, and notifies listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Studio2.Scripts.InfoContent;

namespace Studio2.Scripts.Managers
{
    public class StudioOnboardingState
    {
        public event EventHandler onOnboardingValuesReset;
        
        [JsonProperty]
        private readonly List<OnboardingSection> _hiddenSections;

        public StudioOnboardingState()
        {
            _hiddenSections = new List<OnboardingSection>();
        }

        /// <summary>
        /// A section is visible only when onboarding content is enabled globally, the section is
        /// not None, and it has not been hidden.
        /// </summary>
        public bool IsSectionVisible(OnboardingSection section)
        {
            return StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsOnboardingContentEnabled.Value
                   && section != OnboardingSection.None
                   && !_hiddenSections.Contains(section);
        }

        public void HideSection(OnboardingSection section)
        {
            // A repeat hide returns early, so each section is listed once and no extra save
            // happens.
            if (_hiddenSections.Contains(section)) return;
            
            _hiddenSections.Add(section);
            StudioRuntimeUnity.playerPrefs.Save();
        }

        public bool HasOnboardingValues()
        {
            return _hiddenSections.Count > 0;
        }
        
        public void ResetOnboardingValues(bool save)
        {
            this._hiddenSections.Clear();
            if(save) StudioRuntimeUnity.playerPrefs.Save();
            onOnboardingValuesReset?.Invoke(this, EventArgs.Empty);
        }
    }
}
