/// <summary>
/// Hand filter categories; its only member, SMOOTHING, is one, so zero has no name.
/// </summary>
public enum ActorHandsFilters
{
    SMOOTHING = 1,
}
