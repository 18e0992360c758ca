/*
 * Popup floating panel registered under the second What's New panel identity, adding no other
 * behaviour.
 */
using UnityEngine;
using Jalvorix.Smartsuit.Studio;

namespace Assets.Studio2.Scripts.Views.HelpAndSupportView
{
    public class WhatsNewPanelV2 : PopupFloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.WHATS_NEW_PANEL_V2;
    }
}
