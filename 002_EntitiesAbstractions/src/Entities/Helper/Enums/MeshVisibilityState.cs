/*
 * Flag set for a humanoid mesh: the low three bits pick body, hands and face, higher single bits
 * add overlays, and the named combinations are ORs of the low bits.
 */
using System;
using System.ComponentModel;

namespace Entities.Helper.Enums {
    /// <summary>Which parts of a humanoid's mesh show (body, hands, face) and which overlays draw.</summary>
    [Flags]
    public enum MeshVisibilityState {
        [Description("Default")]
        DontOverride = 0,
        [Description("Body only")]
        Body = 1,
        BodyOnly = Body,
        [Description("Hands only")]
        Hands = 2,
        HandsOnly = Hands,
        GLOVES_ONLY = Hands,
        [Description("Face only")]
        Face = 4,
        FaceOnly = Face,
        [Description("Face and body")]
        FaceAndBody = Body | Face,
        HIDE_GLOVES = FaceAndBody,
        [Description("Hands and face")]
        HandsAndFace = Hands | Face,
        [Description("Full body")]
        FullBody = Body | Hands | Face,
        ShowSkin = 8,
        ShowJointMarkers = 16,
        ShowBones = 32,
        OnlyHandsShowFace = 64,
        OnlyFaceShowHands = 128
    }
}
