namespace JalvorixSession.models
{
    /// <summary>One value of a search facet (a category, a publisher) with how many motions have it.</summary>
    public interface IMotionLibrarySearchParameter
    {
        long hits { get; }
        string GetFilterParameterName();
        string GetFilterParameterDisplayName();
        string GetFilterCategoryName();
    }
}
