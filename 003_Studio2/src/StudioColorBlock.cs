/*
 * Serializable counterpart of a Unity ColorBlock that stores UIColorTags instead of colors, plus a
 * color multiplier and a fade duration, so the actual colors can be resolved through a theme
 * later. Each tag field is exposed through a plain property. A static default block is built once,
 * in the static constructor.
 */
using System;
using UnityEngine;

namespace Studio2.Scripts.UI.ColorManagement
{
    [System.Serializable]
    public class StudioColorBlock
    {
        [SerializeField]
        private UIColorTags m_normalColorTag;

        [SerializeField]
        private UIColorTags m_HighlightedColorTag;

        [SerializeField]
        private UIColorTags m_PressedColorTag;

        [SerializeField]
        private UIColorTags m_SelectedColorTag;

        [SerializeField]
        private UIColorTags m_DisabledColorTag;

        /// <summary>
        /// Built in the static constructor before the type is first used. As a public static field,
        /// any caller can replace it or change its values.
        /// </summary>
        public static StudioColorBlock defaultStudioColorBlock;

        public UIColorTags normalColorTag
        {
            get { return m_normalColorTag; }
            set { m_normalColorTag = value; }
        }

        public UIColorTags highligtedColorTag
        {
            get { return m_HighlightedColorTag; }
            set { m_HighlightedColorTag = value; }
        }

        public UIColorTags pressedColorTag
        {
            get { return m_PressedColorTag; }
            set { m_PressedColorTag = value; }
        }

        public UIColorTags selectedColorTag
        {
            get { return m_SelectedColorTag; }
            set { m_SelectedColorTag = value; }
        }

        public UIColorTags disabledColorTag
        {
            get { return m_DisabledColorTag; }
            set { m_DisabledColorTag = value; }
        }

        /// <summary>
        /// The Range attribute only limits the inspector slider to 1 through 5. Values assigned
        /// through colorMultiplier are not clamped.
        /// </summary>
        [Range(1f, 5f)]
        [SerializeField]
        private float m_ColorMultiplier = 1f;

        [SerializeField]
        private float m_FadeDuration = 0.1f;

        /// <summary>
        /// The object initializer works because every property has a public setter. The multiplier
        /// and fade values repeat the field defaults.
        /// </summary>
        static StudioColorBlock()
        {
            defaultStudioColorBlock = new StudioColorBlock
            {
                normalColorTag = UIColorTags.PrimaryIconNormal,
                highligtedColorTag = UIColorTags.PrimaryIconHover,
                selectedColorTag = UIColorTags.PrimaryIconClick,
                pressedColorTag = UIColorTags.PrimaryIconSelected,
                disabledColorTag = UIColorTags.IconDisabled,
                colorMultiplier = 1.0f,
                fadeDuration = 0.1f
            };
        }

        public float colorMultiplier
        {
            get { return m_ColorMultiplier; }
            set { m_ColorMultiplier = value; }
        }

        public float fadeDuration
        {
            get { return m_FadeDuration; }
            set { m_FadeDuration = value; }
        }
    }
}
