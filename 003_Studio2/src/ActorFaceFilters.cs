/// <summary>
/// Numbers face filter categories and face modifier keys from one, so neither enum has a member for
/// zero.
/// </summary>
public enum ActorFaceFilters
{
    SYNC_EYES = 1,
    EXPRESSION_MODIFIERS = 2,
    BLINK_RANGE = 3,
    AUTO_CORRECTIONS = 4,
}

public enum ActorFaceModifiers
{
    EYES = 1,
    BROWS = 2,
    JAW = 3,
    MOUTH = 4,
    BLINK_RANGE_L = 5,
    BLINK_RANGE_R = 6,
    SYNC_EYES_THRESHOLD = 7
}
