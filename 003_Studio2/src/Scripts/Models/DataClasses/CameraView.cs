/*
 * Enums that choose what a following camera tracks, body or face, and which fixed view applies.
 */
using System;

namespace Studio2.Scripts.Models.DataClasses {
    public enum CameraFollowType {
        BODY,
        FACE
    }

    [Serializable]
    public enum FixedCameraViews {
        None,
        Top,
        Front,
        Back,
        Left,
        Right,
        Bottom,
        Perspective
    }
}
