/*
 * Floating tooltip panel that shows one device performance indicator; SetPanelData copies the
 * indicator's title, description, content and content color into bindable properties and then
 * raises a single change notification.
 */
using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class DeviceLivePerformanceTooltipPanel : FloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.DEVICE_LIVE_PERFORMANCE_PANEL;

        public void SetPanelData(DevicePerformanceIndicator devicePerformanceIndicators)
        {
            Title = devicePerformanceIndicators.title;
            Description = devicePerformanceIndicators.description;
            Content = devicePerformanceIndicators.content;
            ContentColor = devicePerformanceIndicators.contentColor;
            
            RaiseOnValueChanged();
        }
        
        public string Title { get; private set; }
        
        public string Description { get; private set; }
       
        public string Content { get; private set; }
        
        public Color ContentColor { get; private set; }
    }
}
