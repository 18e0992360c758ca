/*
 * Turns a per-frame minimum distance to a coil into show, fade and red-saturation callbacks for an
 * inner sphere. The sphere is shown while the distance is below the show limit plus the fade
 * offset, and it fades in across that band. The enabled and saturated callbacks fire only when
 * their state changes, while the fade callback fires on every call that leaves the sphere shown.
 * Any of the three callbacks may be null.
 */
using UnityEngine;
using Unity.Mathematics;
using System;

namespace Studio2.Scripts.Views.Entities3DView
{
    public class InnerCoilSphereLogic
    {
        private float _coilFade = 0;
    
        private readonly float _innerRadiusShowLimit = 0;
        private readonly float _fadeOffset = 0;
        private readonly float _innerRadius = 0;

        /// <summary>
        /// Both flags start false, so a first call that resolves to hidden and unsaturated fires no
        /// callbacks.
        /// </summary>
        private bool _wasSphereShownLastFrame = false;
        private bool _wasSphereShownRedLastFrame = false;

        private readonly Action<float> _setFadeAction = null;
        private readonly Action<bool> _setEnabledAction = null;
        private readonly Action<bool> _setSaturatedAction = null;

        public InnerCoilSphereLogic(float innerRadius, float innerRadiusShowLimit, float fadeOffset, Action<float> setFadeAction, Action<bool> setEnabledAction, Action<bool> setSaturatedAction)
        {
            _innerRadius = innerRadius;
            _innerRadiusShowLimit = innerRadiusShowLimit;
            _fadeOffset = fadeOffset;
            _setFadeAction = setFadeAction;
            _setEnabledAction = setEnabledAction;
            _setSaturatedAction = setSaturatedAction;
        }

        public void ForceHideInnerSphere()
        {
            // Passes twice the show limit as the distance. This hides the sphere when fadeOffset
            // is no larger than the show limit; for example, a limit of 1 and an offset of 0.5
            // give 2 ≥ 1.5.
            ApplyMinimumDistanceToShader(_innerRadiusShowLimit * 2f);
        }

        public void ApplyMinimumDistanceToShader(float minDistanceToCoil)
        {
            bool isShow = minDistanceToCoil < _innerRadiusShowLimit + _fadeOffset;
            // Saturation tests the inner radius rather than the show limit and, like visibility,
            // fires only on change.
            bool isSaturatedRed = minDistanceToCoil < _innerRadius + _fadeOffset;

            if (isShow)
            {
                if (minDistanceToCoil > _innerRadiusShowLimit)
                {
                    // Example: limit 1, offset 0.5 and distance 1.25 remap to 0.5, giving a fade
                    // of 0.5. At 1.45 the fade is about 0.1, and at or below 1 it is full.
                    _coilFade = math.remap(_innerRadiusShowLimit, _innerRadiusShowLimit + _fadeOffset, 0f, 1f, minDistanceToCoil);
                    _setFadeAction?.Invoke(1f - _coilFade);
                }
                else
                {
                    _setFadeAction?.Invoke(1f);
                }
            }

            if (_wasSphereShownLastFrame != isShow)
            {
                _wasSphereShownLastFrame = isShow;
                _setEnabledAction?.Invoke(isShow);
                if (!isShow)
                {
                    // Fade is zeroed on hide, since fade updates stop while the sphere is hidden.
                    _setFadeAction?.Invoke(0f);
                }
            }

            if (_wasSphereShownRedLastFrame != isSaturatedRed)
            {
                _wasSphereShownRedLastFrame = isSaturatedRed;
                _setSaturatedAction?.Invoke(isSaturatedRed);
            }
        }
    }
}
