/// <summary>
/// Anything that can supply its own tooltip text.
/// </summary>
public interface ITooltipActor
{
    string GetTooltip();
}
