/*
 * The single tooltip floating panel. It holds the text, image and shortcut flag that
 * TooltipsManager sets, raising RaiseOnValueChanged after each change, and moves itself to the
 * given screen position. Closing the panel clears the text and image, and hiding it empties the
 * shortcut key list, so content from one tooltip does not carry into the next.
 */
using Assets.Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Assets.Studio2.Scripts.Views.HelpAndSupportView.KeyboardShortcuts;
using Entities.Abstractions.Helper;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Utilities;
using UnityEngine;
using ILogger = Serilog.ILogger;

namespace Assets.Studio2.Scripts.UI.Tooltip
{
    public class TooltipPopupPanel : FloatingPanelSerializedProperty
    {
        private const int MAX_LINE_LENGTH_CHARS = 50;
        [SerializeField] private ShortcutKeysManager shortcutKeysInstancer;
        private bool _showKeyboardShortcuts = true;

        /// <summary>
        /// Needs both the caller's flag and at least one loaded shortcut key. With no shortcut set
        /// the key list stays empty, so this is false.
        /// </summary>
        public bool ShowKeyboardShortcuts => shortcutKeysInstancer.IsEmpty() == false && _showKeyboardShortcuts;
        public bool HasImage => TooltipImage != null;
        public bool HasTextOrShortcut => !string.IsNullOrWhiteSpace(TooltipText) || ShowKeyboardShortcuts;
        public string TooltipText { get; private set; }
        public Sprite TooltipImage { get; private set; }
        private ILogger _logger;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.TOOLTIP_PANEL;

        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<FloatingPanel>().WithUnityContext(this);
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();

            TooltipText = null;
            TooltipImage = null;
            RaiseOnValueChanged();
        }

        public void SetTooltipPosition(Vector2 position)
        {
            transform.position = position;
        }

        public void SetTooltipText(string text)
        {
            // Long text is split by UiUtilities.StringToMultiLine using the 50-character line
            // limit.
            TooltipText = UiUtilities.StringToMultiLine(text, MAX_LINE_LENGTH_CHARS);
            RaiseOnValueChanged();
        }
        
        public void SetTooltipImage(Sprite image)
        {
            TooltipImage = image;
            RaiseOnValueChanged();
        }
        
        public void SetShowTooltipShortcuts(bool showShortcuts)
        {
            _showKeyboardShortcuts = showShortcuts;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// An unknown action name logs a warning and leaves any existing key list in place. The
        /// change notification is raised in both cases.
        /// </summary>
        public void SetTooltipShortcut(string shortcutName)
        {
            // Get the shortcuts by their action name.
            ShortcutCombination shortcutCombination = ShortcutsManager.instance.GetShortcutByActionName(shortcutName);

            if (shortcutCombination != null)
            {
                // Instantiate as many key icons as shortcut keys are defined for that action.
                shortcutKeysInstancer.SetShortcutsList(shortcutCombination.GetInputCombinationList());
            }
            else
            {
                _logger.Warning("No shortcut found with name " + shortcutName);
            }
            
            RaiseOnValueChanged();
        }

        public void ShowPanel()
        {
            SetPanelVisibility(true);
        }

        /// <summary>
        /// Clearing the keys here is needed because the manager sets a shortcut only when a name is
        /// given. Without this, the next tooltip with no shortcut would show stale keys.
        /// </summary>
        public void HidePanel()
        {
            SetPanelVisibility(false);
            shortcutKeysInstancer.ClearShortcutsList();
        }
    }
}
