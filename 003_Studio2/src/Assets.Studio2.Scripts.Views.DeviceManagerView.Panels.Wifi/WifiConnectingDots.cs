/*
 * Animates three progress dots for a connection stage. A coroutine advances a counter every half
 * second and raises onValueChanged so bound views read Dot1Color to Dot3Color again. The counter
 * also serves as the running flag, where -1 means not started. StopConnecting resets the counter
 * and records a final connected or error state, which overrides the dot colors. A StartConnecting
 * call on an inactive object is deferred until OnEnable, because Unity cannot start a coroutine on
 * an inactive object.
 */
using System.Collections;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels.Wifi
{
    public class WifiConnectingDots : SerializedPropertyBase
    {
        private const float ANIMATION_SPEED = 0.5f;
        private const int DOTS_COUNT = 3;
        private const int UNSTARTED_COUNTER_VALUE = -1;
        
        /// <summary>
        /// A single WaitForSeconds is reused for every tick, so the loop does not allocate one per
        /// iteration.
        /// </summary>
        private readonly WaitForSeconds _connectingDotsWait = new WaitForSeconds(ANIMATION_SPEED);

        private Coroutine _connectingDotsCoroutine;

        private int _counter = UNSTARTED_COUNTER_VALUE;
        private bool _isConnected;
        private bool _hasConnectionError;
        private bool _startOnEnable;

        public Color Dot1Color => GetDotColor(1);
        public Color Dot2Color => GetDotColor(2);
        public Color Dot3Color => GetDotColor(3);
        
        private bool _isConnecting => _counter > UNSTARTED_COUNTER_VALUE;

        private void OnEnable()
        {
            if (_startOnEnable)
            {
                StartConnecting();
            }

            // The flag is cleared on every enable, so a deferred start runs at most once.
            _startOnEnable = false;
        }

        public void StartConnecting()
        {
            // This guard stops a second coroutine from starting while one is already ticking.
            if (_isConnecting)
            {
                return;
            }

            if (!gameObject.activeInHierarchy)
            {
                _startOnEnable = true;
                return;
            }

            ResetValues();
            
            _connectingDotsCoroutine = StartCoroutine(AnimateConnectingDots());
        }

        public void StopConnecting(bool isConnected = false, bool connectionError = false)
        {
            ResetValues();
            _isConnected = isConnected;
            _hasConnectionError = connectionError;

            if (_connectingDotsCoroutine != null)
            {
                StopCoroutine(_connectingDotsCoroutine);
            }
            
            RaiseOnValueChanged();
        }

        private void ResetValues()
        {
            _counter = UNSTARTED_COUNTER_VALUE;
            _isConnected = false;
            _hasConnectionError = false;
        }

        private IEnumerator AnimateConnectingDots()
        {
            while (true)
            {
                // The counter cycles 0, 1, 2, 3, 0. From -1 the first tick gives 0, so no dot is
                // lit. It then gives 1, 2 and 3, and (3 + 1) % 4 wraps it back to 0.
                _counter = ++_counter % (DOTS_COUNT + 1);
                RaiseOnValueChanged();
            
                yield return _connectingDotsWait;
            }
        }

        private Color GetDotColor(int dotNumber)
        {
            // The final states take priority: connected wins over error, and both win over the
            // animation.
            if (_isConnected)
            {
                return StudioColorManager.GetColor(UIColorTags.InputDeviceStatusConnected);
            }

            if (_hasConnectionError)
            {
                return StudioColorManager.GetColor(UIColorTags.InputDeviceStatusError);
            }

            // Dot n is lit when n <= counter. For example, a counter of 2 lights dots 1 and 2 and
            // leaves dot 3 in the background color.
            var dotColor = dotNumber <= _counter ? UIColorTags.InputDeviceStatusConnecting : UIColorTags.InputDeviceStatusConnectingBackground;
            return StudioColorManager.GetColor(dotColor);
        }
    }
}
