/*
 * Lists the kinds of job a StudioRuntimeTask can carry. Members take the default numbering from
 * zero in declaration order, so inserting one shifts the number of every member after it, and
 * stored or compared numbers then change meaning.
 */
namespace StudioRuntimes
{
    /// <summary>What a <see cref="StudioRuntimeTask"/> is doing; the loading screens group their messages by it.</summary>
    public enum StudioRuntimeTaskId
    {
        PROGRESS_OPEN_SCENE,
        CREATE_SCENE,
        CREATE_PROJECT,
        COPY_SCENE,
        ProcessingRecording,
        LibraryTabLoading,
        DELETING_COLLECTION_OR_CLIP,
        DELETING_COLLECTION_OR_CLIP_FROM_TEAM_LIBRARY,
        DOWNLOAD_CONTENT_FROM_LICENSE_SESSION,
        DOWNLOAD_FROM_CLOUDHUB_FROM_LIBRARY,
        DOWNLOAD_MOTION_LIBRARY_CLIP,
        LOAD_MOTION_LIBRARY_CLIP_DATA,
        OPEN_SCENE_FROM_TEAMS_LIBRARY,
        RENAMING_ITEM_WHEN_IMPORTING,
        RESAVING_NEW_COLLECTION,
        UPDATE_CLIPS_IN_THE_LIBRARY,
        UPLOAD_TO_CLOUDHUB_FROM_LIBRARY,
    }
}
