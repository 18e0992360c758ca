/*
 * Holds a paywall type and an open-source string, set in the inspector or through SetValues.
 * OpenUpgradeModal hands both to the shared generic paywall panel, which opens with them.
 */
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Jalvorix.Smartsuit.Studio;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Studio2.Scripts.UI.Elements
{
    public class UpgradeInfoBox : MonoBehaviour
    {
        /// <summary>
        /// FormerlySerializedAs keeps values already saved under the listed names.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("openSource")] private string _openSource;
        [SerializeField] [FormerlySerializedAs("type")] private GenericPaywallTypes _type;

        public void SetValues(GenericPaywallTypes type, string openSource)
        {
            _type = type;
            _openSource = openSource;
        }
        
        public void OpenUpgradeModal()
        {
            FloatingPanel.Get<GenericPaywallFloatingPanel>(FloatingPanelIdentity.COMMERCIAL_FLOWS_GENERIC_MODAL).SetPaywallTypeAndOpen(_type, _openSource);
        }
    }
}
