using GarmeDor.models.ValueObjects;

namespace StudioRuntimes.Presets
{
    /// <summary>A preset a team member made (not a built-in one): who made it and when.</summary>
    public interface ICustomPreset : IStudioPreset
    {
        UserId CreatedBy { get; }
        long CreatedAt { get; }
    }
}
