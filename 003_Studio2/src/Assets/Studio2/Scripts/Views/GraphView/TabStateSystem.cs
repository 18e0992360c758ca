/*
 * Switches between tabs by index. Each TabState activates or deactivates its listed GameObjects.
 * TabStateSystem exits the old state, enters the new one and then notifies listeners.
 */
using System;
using UnityEngine;

namespace Studio2.Scripts.Views.GraphView.UI
{
    [Serializable]
    public class TabState
    {
        [SerializeField] private string friendlyName;
        public GameObject[] visibleInState;

        public void EnterState()
        {
            foreach (GameObject go in visibleInState)
            {
                go.SetActive(true);
            }
        }

        public void ExitState()
        {
            foreach (GameObject go in visibleInState)
            {
                go.SetActive(false);
            }
        }
    }

    public class TabStateSystem : MonoBehaviour
    {
        [SerializeField] int _state;
        public int CurrentState => _state;

        public EventHandler<int> onStateChange;

        [SerializeField]
        TabState[] states;

        public void SetState(int state)
        {
            // Requesting the current state does nothing: no objects toggle and no event is raised.
            if (state != _state)
            {
                // A negative current state means none is active, so there is nothing to exit; the
                // new index must be a valid index into states.
                if(_state >= 0)
                    states[_state].ExitState();

                _state = state;

                states[_state].EnterState();

                onStateChange?.Invoke(this, _state);
            }
        }

        void Start()
        {
            SetState(_state);
        }
    }
}
