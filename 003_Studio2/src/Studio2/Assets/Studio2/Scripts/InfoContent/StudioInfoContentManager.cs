using System;
using UnityEngine;

namespace Studio2.Scripts.InfoContent
{
    /// <summary>
    /// Holds the info content assets of the scene (the release notes and the onboarding hints) for the views that show them.
    /// </summary>
    public class StudioInfoContentManager : MonoBehaviour
    {
        private static StudioInfoContentManager s_instance;

        [SerializeField]
        private StudioInfoContentConfig _config = new StudioInfoContentConfig();
        public static StudioInfoContentConfig Config => s_instance?._config;

        private void Awake()
        {
            s_instance = this;
        }

        [Serializable]
        public class StudioInfoContentConfig
        {
            public StudioReleases StudioReleasesInfo;
            public OnboardingSections OnboardingSections;
        }
    }
}
