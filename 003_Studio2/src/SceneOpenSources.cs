/// <summary>
/// Where a scene was opened from, with UNKNOWN as zero and each source numbered after it.
/// </summary>
public enum SceneOpenSources
{
    UNKNOWN = 0,
    HEADER_SCENE_TAB = 1,
    NEW_SCENE = 2,
    COPY_SCENE = 3,
    HOME_RECENT_SCENES = 4,
    PROJECTS_VIEW = 5,
    SINGLE_PROJECT_VIEW = 6,
    SAMPLE_SCENES = 7,
    REFRESH_SCENE = 8,
}
