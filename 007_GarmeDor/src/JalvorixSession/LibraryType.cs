namespace JalvorixSession
{
    /// <summary>Which library a view shows: the motion library store, the team's library or the user's own; the
    /// other spellings the code uses are the same values.</summary>
    public enum LibraryType
    {
        Motion,
        MOTION_LIBRARY = Motion,
        Purchase = Motion,
        Team,
        TEAM = Team,
        TEAM_LIBRARY = Team,
        User = Motion,
    }
}
