namespace DeviceLibrary
{
    /// <summary>The part of the body (or the role) an input device covers.</summary>
    public enum InputDeviceTypes
    {
        NONE,
        SUIT,
        suit,
        Body,
        LEFT_HAND,
        LeftHand,
        gloveLeft,
        SMARTGLOVE_LEFT,
        RIGHT_HAND,
        RightHand,
        gloveRight,
        SMARTGLOVE_RIGHT,
        FACECAP,
        face,
        FACE_MOUNT,
        COIL,
        COIL_PRO,
    }
}
