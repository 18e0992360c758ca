namespace DeviceLibrary
{
    /// <summary>What a USB result code means to the user.</summary>
    public struct USBErrorInfo
    {
        public int errorCode;
        public string title;
        public string description;
        public string url;
    }
}
