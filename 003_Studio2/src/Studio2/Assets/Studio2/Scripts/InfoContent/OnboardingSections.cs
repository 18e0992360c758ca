/*
 * Stores onboarding text and an optional link for each section as a Unity asset created from the
 * Assets menu. GetSectionContent returns null for any section with no entry, and HasURL tells
 * whether a usable link is present.
 */
using System;
using UnityEngine;

namespace Studio2.Scripts.InfoContent
{
    [CreateAssetMenu(fileName = "New Onboarding Sections", menuName = "Scriptable Objects/Onboarding Sections", order = 3)]
    public class OnboardingSections : ScriptableObject
    {
        [SerializeField] private SerializedDictionary<OnboardingSection, OnboardingSectionContent> _sections = new SerializedDictionary<OnboardingSection, OnboardingSectionContent>();

        public OnboardingSectionContent GetSectionContent(OnboardingSection section)
        {
            if (!_sections.TryGetValue(section, out var content)) { return null; }

            return content;
        }
    }

    [Serializable]
    public class OnboardingSectionContent
    {
        public string Text;
        public string LinkURL;

        /// <summary>
        /// A null, empty or whitespace-only link counts as no link.
        /// </summary>
        public bool HasURL => !string.IsNullOrWhiteSpace(LinkURL);

        public OnboardingSectionContent(string text, string link)
        {
            Text = text;
            LinkURL = link;
        }
    }
}
