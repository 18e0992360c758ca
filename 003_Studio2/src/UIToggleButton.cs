/*
 * Swaps a toggle's sprite and colors between an on look and an off look. Awake finds the required
 * Toggle, subscribes to its value changes and fills in both states' colors from the studio color
 * manager. Each change then sets the image sprite, and when setImageColors is true, it also sets
 * the background and icon colors from the matching state. OnValidate previews the off sprite in
 * the editor. ManuallySetImageState applies a look without changing the toggle itself.
 */
using Entities.Abstractions.Helper;
using Serilog;
using Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Managers;
using Studio2.Scripts.UI.ColorManagement;
using System;
using UnityEngine;
using UnityEngine.UI;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Studio2.Scripts.UI.ToggleButton
{
    [RequireComponent(typeof(Toggle))]
    public class UIToggleButton : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] Image image;
        [SerializeField] Image icon;

        [SerializeField] bool setImageColors = true;
        [Header("States")]
        [SerializeField] ToggleState onState;
        [SerializeField] ToggleState offState;

        /// <summary>
        /// Only the sprite is serialized. The colors are properties, which Unity does not
        /// serialize, so they start white and get their real values in Awake.
        /// </summary>
        [Serializable]
        public class ToggleState
        {
            public Sprite sprite;
            public Color fgColor { get; private set; } = Color.white;
            public Color bgColor { get; private set; } = Color.white;
            public void SetColors(Color fgColor, Color bgColor)
            {
                this.fgColor = fgColor;
                this.bgColor = bgColor;
            }
        }

        Toggle toggle;
        
        ILogger _logger;

        void Awake()
        {
            _logger = Logger.GetLogger<UIToggleButton>().WithUnityContext(this);
            toggle = GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(ToggleScriptOnValueChanged);
            }
            else
            {
                _logger.Error("UIToggleButton: Toggle component reference was null");
            }

            // The on state uses the selected foreground and background colors. The off state uses
            // the normal primary icon color and the unselected background.
            onState.SetColors(
                fgColor: StudioColorManager.GetColor(UIColorTags.SelectedForeground),
                bgColor: StudioColorManager.GetColor(UIColorTags.SelectedBackground)
            );

            offState.SetColors(
                fgColor: StudioColorManager.GetColor(UIColorTags.PrimaryIconNormal),
                bgColor: StudioColorManager.GetColor(UIColorTags.UnselectedBackground)
            );
        }

        void OnValidate()
        {
            if (image != null)
            {
                // Prefers the off sprite, matching an unchecked toggle, and falls back to the on
                // sprite.
                if (offState != null) { image.sprite = offState.sprite; }
                else if (onState != null) { image.sprite = onState.sprite; }
            }
        }

        void OnDestroy()
        {
            if (toggle != null)
            {
                toggle.onValueChanged.RemoveListener(ToggleScriptOnValueChanged);
            }
        }
        
        /// <summary>
        /// Calls the handler directly, so toggle.isOn and the toggle's listeners are left
        /// untouched.
        /// </summary>
        public void ManuallySetImageState(bool stateToSet)
        {
            ToggleScriptOnValueChanged(stateToSet);
        }

        void ToggleScriptOnValueChanged(bool isToggleOn)
        {
            if (toggle != null)
            {
                // While the toggle is on, its own color tint transition is turned off so it does
                // not blend with the on colors. Turning it off restores the tint.
                toggle.transition = isToggleOn ? Selectable.Transition.None : Selectable.Transition.ColorTint;
            }

            if (image != null)
            {
                image.sprite = isToggleOn ? onState.sprite : offState.sprite;
                if (setImageColors) { image.color = isToggleOn ? onState.bgColor : offState.bgColor; }
            }
            if (icon != null & setImageColors)
            {
                icon.color = isToggleOn ? onState.fgColor : offState.fgColor;
            }
        }
    }
}
