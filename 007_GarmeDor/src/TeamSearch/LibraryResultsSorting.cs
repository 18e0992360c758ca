namespace TeamSearch
{
    /// <summary>Orders of the library's search results; each is its own search index.</summary>
    public enum LibraryResultsSorting
    {
        NEW_FIRST,
        OLD_FIRST,
        NAME_ASC,
        NAME_DESC,
        PRICE_ASC,
        PRICE_DESC,
    }
}
