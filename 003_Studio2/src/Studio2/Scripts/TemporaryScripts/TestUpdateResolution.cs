using TMPro;
using UnityEngine;

namespace Studio2.Scripts.TemporaryScripts
{
    /// <summary>
    /// Temporary class to test when the game resolution changes.
    /// </summary>
    public class TestUpdateResolution : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI text;
        /// <summary>
        /// <para>The change on the screen resolution is being calculated twice apparently, so this
        /// will ensure that the calculation and the window resizing action will happen once.</para>
        ///
        /// <para>Unity did not explain this weird behaviour yet.</para>
        /// </summary>
        private const float TimeBetweenScreenChangeCalculations = 0.5f;
        /// <summary>
        /// Time of the last handled change. It is set in Awake so that changes within the first
        /// half second are ignored too.
        /// </summary>
        private float _lastScreenChangeCalculationTime = 0;

        private void Awake()
        {
            _lastScreenChangeCalculationTime = Time.time;
        }

        private void SetResolution()
        {
            Screen.SetResolution(Screen.width, Screen.height,Screen.fullScreen);
        }
        
        /// <summary>
        /// Changes within 0.5 seconds of the last handled one are dropped. For example, a second
        /// call at 0.3 s is ignored and one at 0.6 s is handled.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            if (Time.time - _lastScreenChangeCalculationTime < TimeBetweenScreenChangeCalculations)
            {
                return;
            }
            
            _lastScreenChangeCalculationTime = Time.time;
            
            SetResolution();
            
            text.text = $"Resolution: {Screen.width}x{Screen.height}";
        }
    }
}
