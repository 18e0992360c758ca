using UnityEngine;

/// <summary>Runs the actions queued with <see cref="AsyncThread"/> each frame.</summary>
public class AsyncThreadDispatcher : MonoBehaviour
{
    private void Update()
    {
        AsyncThread.RunQueued();
    }
}
