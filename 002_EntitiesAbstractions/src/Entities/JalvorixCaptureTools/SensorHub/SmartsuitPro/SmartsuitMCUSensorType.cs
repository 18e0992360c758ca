/*
 * Names the suit's sensors; without explicit values they number from 0 in declaration order, from
 * Hip = 0 to RightFoot = 18.
 */
namespace Entities.JalvorixCaptureTools.SensorHub.SmartsuitPro {
    /// <summary>The 19 sensors of a Smartsuit Pro.</summary>
    public enum SmartsuitMCUSensorType {
        Hip,
        Stomach,
        Chest,
        Neck,
        Head,
        LeftShoulder,
        LeftArm,
        LeftForearm,
        LeftHand,
        RightShoulder,
        RightArm,
        RightForearm,
        RightHand,
        LeftThigh,
        LeftLeg,
        LeftFoot,
        RightThigh,
        RightLeg,
        RightFoot
    }
}
