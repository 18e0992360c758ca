/*
 * Button for one tab: a click asks the TabStateSystem to switch to _targetState, and every state
 * change recolors the image with the on or off color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.GraphView.UI
{
    public class TabStateButton : MonoBehaviour
    {
        [SerializeField] private TabStateSystem _tabSystem;
        [SerializeField] private int _targetState;
        [SerializeField] private Color _onStateColor;
        [SerializeField] private Color _offStateColor;

        [SerializeField] private Selectable _selectable;
        [SerializeField] private Image _image;
        [SerializeField] private Button _button;

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset; it fills the
        /// references from this object and its parents.
        /// </summary>
        private void Reset()
        {
            _tabSystem = GetComponentInParent<TabStateSystem>();
            _button = GetComponent<Button>();
            _image = GetComponent<Image>();
        }

        void Start()
        {
            _tabSystem.onStateChange += OnStateChange;
            _button.onClick.AddListener(SetState);
            // Applies the current state once, so the color is right before any change event
            // arrives.
            OnStateChange(this, _tabSystem.CurrentState);
        }

        private void OnDestroy()
        {
            // Unsubscribes so the system no longer calls into a destroyed button.
            _tabSystem.onStateChange -= OnStateChange;
            _button.onClick.RemoveListener(SetState);
        }

        private void OnStateChange(object sender, int state)
        {
            _image.color = state == _targetState ? _onStateColor : _offStateColor;
        }

        public void SetState()
        {
            _tabSystem.SetState(_targetState);
        }
    }
}
