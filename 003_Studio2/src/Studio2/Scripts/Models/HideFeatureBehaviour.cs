/*
 * Binds its GameObject's active state to the visibility value of one development feature in
 * HideFeaturesManager, optionally inverted. Awake subscribes to changes and applies the current
 * value at once. OnDestroy unsubscribes, so the shared value keeps no handler for a destroyed
 * object.
 */
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Studio2.Scripts.Models
{
    public class HideFeatureBehaviour : MonoBehaviour
    {
        public DevelopmentFeatureItemsEnum developmentFeatureItemsEnum;
        public bool invertedBool;
        
        private void Awake()
        {
            HideFeaturesManager.developmentFeatures[developmentFeatureItemsEnum].isVisible.onValueChanged+= IsVisible_onValueChanged;
            CheckValue(HideFeaturesManager.developmentFeatures[developmentFeatureItemsEnum].isVisible.Value);
        }

        private void OnDestroy()
        {
            HideFeaturesManager.developmentFeatures[developmentFeatureItemsEnum].isVisible.onValueChanged-= IsVisible_onValueChanged;
        }

        private void IsVisible_onValueChanged(object sender, bool e)
        {
            CheckValue(e);
        }

        void CheckValue(bool value)
        {
            bool display = invertedBool ? !value : value;
            
            // SetActive is called only when the state actually changes.
            if(gameObject.activeSelf != display)
                gameObject.SetActive(display);
        }
    }
}
