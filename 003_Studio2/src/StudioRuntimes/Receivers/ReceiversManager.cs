using System;
using DeviceLibrary.USB;
using DeviceLibrary.WiFi;

namespace StudioRuntimes.Receivers
{
    /// <summary>Where live data comes in: USB devices, the Wi-Fi sensor hub and the phone app's face capture.</summary>
    public class ReceiversManager : IDisposable
    {
        public USBManager USBManager { get; }
        public WiFiManager WifiManager { get; }
        public FaceCaptureReceiver FaceCaptureReceiver { get; } = new FaceCaptureReceiver();

        public ReceiversManager(USBManager usbManager, WiFiManager wifiManager)
        {
            USBManager = usbManager;
            WifiManager = wifiManager;
        }

        public void Dispose()
        {
            USBManager.StopListening();
            WifiManager.StopListening();
            FaceCaptureReceiver.Abort().Wait();
        }
    }
}
