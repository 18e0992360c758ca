namespace DeviceLibrary
{
    /// <summary>The part of the body (or the role) an input device covers; the other spellings the code uses are the same values.</summary>
    public enum InputDeviceTypes
    {
        NONE,
        SUIT,
        suit = SUIT,
        Body = SUIT,
        LEFT_HAND,
        LeftHand = LEFT_HAND,
        gloveLeft = LEFT_HAND,
        SMARTGLOVE_LEFT = LEFT_HAND,
        RIGHT_HAND,
        RightHand = RIGHT_HAND,
        gloveRight = RIGHT_HAND,
        SMARTGLOVE_RIGHT = RIGHT_HAND,
        FACECAP,
        face = FACECAP,
        FACE_MOUNT = FACECAP,
        COIL,
        COIL_PRO,
    }
}
