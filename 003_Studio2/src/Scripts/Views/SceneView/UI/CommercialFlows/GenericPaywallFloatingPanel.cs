/*
 * Builds a generic upgrade prompt whose text depends on which gated feature triggered it. A caller
 * passes the feature kind and the opening source to SetPaywallTypeAndOpen, which stores the kind
 * before opening the panel, so the text properties and the shown-event tracking read the right
 * kind. Super text, button text and the compare-plans visibility depend only on whether the plan
 * can be upgraded. Title and description switch on the stored kind and fill in its enum
 * description and the current plan name.
 */
using Jalvorix.Smartsuit.Studio;
using Entities.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows
{
    public class GenericPaywallFloatingPanel : PaywallModalBase
    {
        /// <summary>
        /// The feature kind that every text getter and the tracking call switch on; it holds the
        /// enum's zero value until SetPaywallTypeAndOpen sets it.
        /// </summary>
        private GenericPaywallTypes _type;

        /// <summary>
        /// Every generic prompt reports the same modal type, whatever _type holds.
        /// </summary>
        protected override void SetPaywallModalType() => PaywallModalType = PaywallModalType.SUBSCRIPTION_PLAN_UPGRADE_NEEDED;
        protected override void SetLearnMoreLink()=> LearnMoreLink = DEFAULT_LEARN_MORE_LINK;

        /// <summary>
        /// Reads _type, so the kind must be stored before the panel opens.
        /// </summary>
        protected override void TrackPanelShown() => MixPanelTrackingManager.TrackPaywallModalShown(_type, OpenSource);

        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.COMMERCIAL_FLOWS_GENERIC_MODAL;

        public void SetPaywallTypeAndOpen(GenericPaywallTypes type, string source)
        {
            // Stored before OpenFromSource so anything the base runs while opening, such as
            // TrackPanelShown, sees the new kind rather than the previous one.
            _type = type;
            OpenFromSource(source);
        }

        public string GetTitleText()
        {
            // Feature kinds read "You don't have access to X" and the three LIMIT_REACHED kinds
            // read "Limit reached for X". GENERIC, ELEVATION_TRACKING_UNAVAILABLE and any unlisted
            // kind fall to the plain upgrade title.
            switch (_type)
            {
                case GenericPaywallTypes.LIVESTREAMING:
                case GenericPaywallTypes.EXPORT_FILE_FORMATS:
                case GenericPaywallTypes.EXPORT_SKELETON_OVERRIDES:
                case GenericPaywallTypes.EXPORT_ADVANCED_OPTIONS:
                case GenericPaywallTypes.IMPORT_CHARACTER:
                case GenericPaywallTypes.ADVANCED_COMMAND_API:
                case GenericPaywallTypes.UDP_TRIGGER_MESSAGE:
                case GenericPaywallTypes.FACE_CAPTURE:
                case GenericPaywallTypes.ACTOR_PROFILE_PRESETS_UNAVAILABLE:
                case GenericPaywallTypes.EXPORT_OPTIONS_PRESETS_UNAVAILABLE:
                case GenericPaywallTypes.FACE_FILTERS_PRESETS_UNAVAILABLE:
                    return $"You don't have access to {_type.GetDescription()}";
                case GenericPaywallTypes.ACTOR_PROFILE_PRESETS_LIMIT_REACHED :
                case GenericPaywallTypes.EXPORT_OPTIONS_PRESETS_LIMIT_REACHED:
                case GenericPaywallTypes.FACE_FILTERS_PRESETS_LIMIT_REACHED  :
                    return $"Limit reached for {_type.GetDescription()}";
                default:
                    return "Upgrade to access more features";
            }
        }

        private string GetDescriptionText()
        {
            // Plural kinds (export options, preset sets) take "are" and singular features take
            // "is". For example, LIVESTREAMING on a plan named P gives "<its description> is not
            // available on the P."
            switch (_type)
            {
                case GenericPaywallTypes.GENERIC:
                    return $"If you want to access the full power of Jalvorix Studio, you will need to upgrade your {CurrentPlanName}.";
                case GenericPaywallTypes.EXPORT_FILE_FORMATS:
                case GenericPaywallTypes.EXPORT_SKELETON_OVERRIDES:
                case GenericPaywallTypes.EXPORT_ADVANCED_OPTIONS:
                case GenericPaywallTypes.ADVANCED_COMMAND_API:
                case GenericPaywallTypes.ACTOR_PROFILE_PRESETS_UNAVAILABLE:
                case GenericPaywallTypes.EXPORT_OPTIONS_PRESETS_UNAVAILABLE:
                case GenericPaywallTypes.FACE_FILTERS_PRESETS_UNAVAILABLE:
                    return $"{_type.GetDescription()} are not available on the {CurrentPlanName}.";
                case GenericPaywallTypes.LIVESTREAMING:
                case GenericPaywallTypes.IMPORT_CHARACTER:
                case GenericPaywallTypes.UDP_TRIGGER_MESSAGE:
                case GenericPaywallTypes.FACE_CAPTURE:
                case GenericPaywallTypes.ELEVATION_TRACKING_UNAVAILABLE:
                    return $"{_type.GetDescription()} is not available on the {CurrentPlanName}.";
           
                case GenericPaywallTypes.ACTOR_PROFILE_PRESETS_LIMIT_REACHED:
                case GenericPaywallTypes.EXPORT_OPTIONS_PRESETS_LIMIT_REACHED:
                case GenericPaywallTypes.FACE_FILTERS_PRESETS_LIMIT_REACHED:
                    return $"You have reached the maximum amount of {_type.GetDescription()} on the {CurrentPlanName}.";
            }

            // Reached by any kind that no case lists, because the switch returns only from inside
            // its cases.
            return $"This feature is not available on the {CurrentPlanName}.";
        }

        /// <summary>
        /// When no upgrade is possible, the super text and the button steer toward a contact
        /// request instead of an upgrade.
        /// </summary>
        public string SuperText => !CanUpgradePlan ? "Contact us for a custom plan quote" : "You'll need to upgrade your plan";
        public string TitleText => GetTitleText();
        public string DescriptionText => GetDescriptionText();
        public string ButtonText => !CanUpgradePlan ? "Contact us" : "Upgrade now"; 
        public bool ShowComparePlansButton => CanUpgradePlan;
    }
}
