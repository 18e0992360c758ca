namespace DeviceLibrary.Models
{
    /// <summary>Whether a device gets its address from the network (AUTO) or is given one (MANUAL).</summary>
    public enum DhcpMode
    {
        AUTO = 0,
        MANUAL = 1,
    }
}
