/*
 * Whether recording is allowed: zero means allowed, and each nonzero value names one blocking
 * reason.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public enum RecordingAllowedStates
    {
        ALLOWED = 0,
        MAX_CLIPS_DURATION_REACHED = 1,
        ROLE_CANNOT_CREATE = 2,
        NO_PAIRED_LIVE_INPUTS = 3,
        NO_VISIBLE_PAIRED_ENTITY = 4,
        PAIRED_DISCONNECTED_INPUTS = 5
    }
}
