/*
 * Popup floating panel registered under the What's New panel identity, with no other behaviour.
 */
using UnityEngine;
using Jalvorix.Smartsuit.Studio;

namespace Assets.Studio2.Scripts.Views.HelpAndSupportView
{
    public class WhatsNewPanel : PopupFloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.WHATS_NEW_PANEL;
    }
}
