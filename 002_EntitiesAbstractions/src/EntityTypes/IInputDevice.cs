namespace EntityTypes {
    /// <summary>A live input device as the scene knows it: by its device id.</summary>
    public interface IInputDevice {
        string DeviceID { get; }
    }
}
