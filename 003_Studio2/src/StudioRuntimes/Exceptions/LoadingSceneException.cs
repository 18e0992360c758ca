/*
 * Wraps a scene-loading failure as LOADING_SCENE_FAILED and records the scene id in the metadata.
 */
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.UI.MessageBox;

namespace Studio2.Scripts.Exceptions;

public class LoadingSceneException : ErrorCodeException
{
    public LoadingSceneException(SceneId sceneId, System.Exception innerException) : base(ErrorCode.LOADING_SCENE_FAILED, innerException)
    {
        // A null sceneId stores a null value under "scene_id" rather than omitting the key.
        metadata.Add("scene_id", sceneId?.Value);
    }
}
