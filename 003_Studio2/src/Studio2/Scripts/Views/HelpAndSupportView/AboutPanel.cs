/*
 * Popup floating panel identified as the about panel; it adds no behaviour of its own.
 */
using UnityEngine;
using Jalvorix.Smartsuit.Studio;

namespace Assets.Studio2.Scripts.Views.HelpAndSupportView
{
    public class AboutPanel : PopupFloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.ABOUT_PANEL;
    }
}
