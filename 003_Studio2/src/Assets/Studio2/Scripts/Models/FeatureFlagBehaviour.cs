/*
 * Shows or hides its GameObject according to a UI feature flag chosen by name. On Awake it loads
 * the flag list and finds the flag whose Name equals selectedFlag. In play mode it sets the object
 * active to inverted XOR the flag's IsEnabled result; outside play mode it only logs that value.
 */
using Entities.Helper;
using Serilog;
using UnityEngine;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using System.Linq;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;
namespace Studio2.Scripts.Models
{
    public class FeatureFlagBehaviour : MonoBehaviour
    {
        public FeatureFlagForUI[] featureFlags;
        
        [HideInInspector]
        public int choiceIndex;
        
        [HideInInspector]
        public string selectedFlag;
        
        [HideInInspector]
        public bool inverted;

        private ILogger _logger;
        
        void Awake()
        {
            _logger = Logger.GetLogger<FeatureFlagBehaviour>().WithUnityContext(this); 
            SetFeatureFlagTypes();
            UpdateFeatureFlag();
        }

        public void SetFeatureFlagTypes()
        {
            featureFlags = FeatureFlags.UIFlags;
        }

        public void UpdateFeatureFlag()
        {
            // An unknown or empty selectedFlag matches nothing, so the object's active state is
            // left untouched.
            var flag = featureFlags.FirstOrDefault(x => x.Name == selectedFlag);
            if (flag == null)
                return;

            var disable = flag.IsEnabled();

            if (Application.isPlaying)
            {
                gameObject.SetActive(inverted ^ disable);
            }
            else
            {
                _logger.Debug($"this is gonna be disabled {inverted ^ disable}", this.transform);
            }
        }
    }
}
