/*
 * Camera navigation modes numbered explicitly, None at zero, Orbit at five.
 */
namespace Studio2.Scripts.Views.Entities3DView
{
    public enum CameraNavigationOperationType
    {
        None = 0,
        FreeLook = 1,
        Pan = 2,
        Zoom = 3,
        KeyboardFly = 4,
        Orbit = 5
    }
}
