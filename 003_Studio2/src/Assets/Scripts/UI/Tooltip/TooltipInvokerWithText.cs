/*
 * Adds text, image and shortcut content to the hover tooltip. The show request is refused when
 * there is neither text nor image, or when the option is set and a Selectable parent is not
 * interactable. The setters change the stored content and, while the tooltip is on, forward it to
 * TooltipsManager, which ignores calls from an invoker that is not current.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI.Tooltip
{
    [System.Serializable]
    public class TooltipInvokerWithText : TooltipInvokerBase
    {
        [SerializeField] private float showDelayOverride = 0.5f;
        [SerializeField] private float hideDelayOverride = 0.25f;

        [SerializeField] private string tooltipText;
        [SerializeField] private string keyboardActionName;
        [SerializeField] private bool showOnlyIfInteractable = false;
        [SerializeField] private bool useCustomDelays;
        [SerializeField] private Sprite _tooltipImage;
        
        /// <summary>
        /// Inspector values captured in Awake, so passing null to the text or image setter restores
        /// them.
        /// </summary>
        private string _originalText;
        private Sprite _originalImage;
        private bool _showShortcuts = true;

        private bool _hasContent => !string.IsNullOrWhiteSpace(tooltipText) || _tooltipImage != null;
        private Selectable _selectableComponent;

        /// <summary>
        /// The custom delays overwrite the manager's values only because they run after base.Awake
        /// has read them; swapping the order would undo them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _originalText = tooltipText;
            _originalImage = _tooltipImage;
            
            // Cache the Selectable instance for later.
            if (GetComponentInParent<Selectable>() is { } selectable)
            {
                _selectableComponent = selectable;
            }
            
            if (useCustomDelays)
            {
                ShowDelay = showDelayOverride;
                HideDelay = hideDelayOverride;
            }
        }

        public void SetTooltipInvokerText(string text)
        {
            tooltipText = text ?? _originalText;
            if (TooltipIsOn)
            {
                TooltipsManager.SetTooltipText(this, tooltipText);
            }
        }
        
        public void SetTooltipInvokerImage(Sprite image)
        {
            _tooltipImage = image != null ? image : _originalImage;
            if (TooltipIsOn)
            {
                TooltipsManager.SetTooltipImage(this, _tooltipImage);
            }
        }
        
        public void SetKeyboardActionName(string actionName)
        {
            keyboardActionName = actionName;
            if (TooltipIsOn)
            {
                TooltipsManager.SetTooltipShortcut(this, keyboardActionName);
            }
        }
        
        public void SetTooltipShortcutsShown(bool isShown)
        {
            // Stays false when no action name is set, whatever isShown says.
            _showShortcuts = !string.IsNullOrWhiteSpace(keyboardActionName) && isShown;

            if (TooltipIsOn)
            {
                TooltipsManager.ShowTooltipShortcuts(this, _showShortcuts);
            }
        }

        protected override bool RequestShowTooltip()
        {
            if (!_hasContent)
            {
                return false;
            }

            // Without a Selectable parent the interactable check is skipped, so the tooltip can
            // still show.
            if (showOnlyIfInteractable && _selectableComponent != null && !_selectableComponent.IsInteractable())
            {
                return false;
            }

            // Returning true lets the base class record the tooltip as on; this manager overload
            // itself returns nothing.
            TooltipsManager.ShowTooltip(this, tooltipText, _tooltipImage, keyboardActionName, _showShortcuts);
            return true;
        }
    }
}
