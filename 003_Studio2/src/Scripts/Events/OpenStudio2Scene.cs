/*
 * Writes the fixed value 3 into a shared int event variable whenever OpenScene is called.
 */
using UnityEngine;

public class OpenStudio2Scene : MonoBehaviour
{
    [SerializeField] private EventVariable<int> _enabledView;
    
    public void OpenScene()
    {
        _enabledView.Value = 3;
    }
}
