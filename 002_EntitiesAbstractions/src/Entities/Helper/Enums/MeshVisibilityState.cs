using System;

namespace Entities.Helper.Enums {
    /// <summary>Which parts of a humanoid's mesh show (body, hands, face) and which overlays draw.</summary>
    [Flags]
    public enum MeshVisibilityState {
        DontOverride = 0,
        Body = 1,
        BodyOnly = Body,
        Hands = 2,
        HandsOnly = Hands,
        GLOVES_ONLY = Hands,
        Face = 4,
        FaceOnly = Face,
        FaceAndBody = Body | Face,
        HIDE_GLOVES = FaceAndBody,
        HandsAndFace = Hands | Face,
        FullBody = Body | Hands | Face,
        ShowSkin = 8,
        ShowJointMarkers = 16,
        ShowBones = 32,
        OnlyHandsShowFace = 64,
        OnlyFaceShowHands = 128
    }
}
