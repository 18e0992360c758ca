namespace DeviceLibrary
{
    /// <summary>What an actor can do with each kind of input device.</summary>
    public static class InputDeviceTypesExtensions
    {
        /// <summary>An actor pairs with one suit, one glove per hand and one face capture (each under its main name); a Coil Pro
        /// serves the whole scene and pairs with no actor.</summary>
        public static bool CanPairToActor(this InputDeviceTypes inputDeviceType) =>
            inputDeviceType is InputDeviceTypes.SUIT or InputDeviceTypes.LEFT_HAND or InputDeviceTypes.RIGHT_HAND or InputDeviceTypes.FACECAP;
    }
}
