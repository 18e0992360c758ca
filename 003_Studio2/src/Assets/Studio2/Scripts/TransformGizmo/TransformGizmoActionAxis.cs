/// <summary>
/// Class contains all possible transform gizmo actions (disired translation/scale and rotation directions).
/// </summary>
public class TransformGizmoActionAxis
{
    public enum TransformGizmoActionAxisEnum
    {
        TRANSLATE_X,
        TRANSLATE_Y,
        TRANSLATE_Z,

        TRANSLATE_XY,
        TRANSLATE_XZ,
        TRANSLATE_YZ,

        ROTATE_X,
        ROTATE_Y,
        ROTATE_Z,

        SCALE_X,
        SCALE_Y,
        SCALE_Z,

        /// <summary>
        /// TRANSLATE_XYZ drags on a camera-facing plane because SetManipulationPlane groups it with
        /// the two-axis translations.
        /// </summary>
        TRANSLATE_XYZ,
        ROTATE_XYZ,
        SCALE_XYZ
    }
}
