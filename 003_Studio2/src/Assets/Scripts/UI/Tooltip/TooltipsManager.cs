/*
 * Static front for the one tooltip panel. Invokers call the static methods, which forward to the
 * instance stored in Awake, and that instance fills and shows the panel found by
 * FloatingPanel.Get. The invoker that last showed the tooltip is remembered, and text, image,
 * shortcut and hide calls from any other invoker are ignored. This stops a late hide from an old
 * element closing a newer tooltip. The delay and follow-mouse settings are exposed from the
 * inspector values through static properties.
 */
using Jalvorix.Smartsuit.Studio;
using UnityEngine;

namespace Assets.Studio2.Scripts.UI.Tooltip
{
    /// <summary>
    /// Handles the tooltip's delays and content of tooltips.
    /// </summary>
    public class TooltipsManager : MonoBehaviour
    {
        public const float DEFAULT_SHOW_TOOLTIP_DELAY = 0.5f;
        public const float DEFAULT_HIDE_TOOLTIP_DELAY = 0.25f;
        
        [SerializeField] private float showDelay = DEFAULT_SHOW_TOOLTIP_DELAY;
        [SerializeField] private float hideDelay = DEFAULT_HIDE_TOOLTIP_DELAY;
        [SerializeField] private bool followMouseOnHover;

        /// <summary>
        /// Set by each Awake, so the last manager to wake is the one used. The static properties
        /// and methods throw NullReferenceException if no Awake has run yet.
        /// </summary>
        private static TooltipsManager s_instance;
        
        private TooltipPopupPanel _mPanel;
        /// <summary>
        /// Looks the panel up lazily, and again whenever the cached reference compares null, as a
        /// destroyed Unity object does.
        /// </summary>
        private TooltipPopupPanel _panel
        {
            get
            {
                if (_mPanel == null)
                {
                    _mPanel = FloatingPanel.Get<TooltipPopupPanel>(FloatingPanelIdentity.TOOLTIP_PANEL);
                }

                return _mPanel;
            }
        }
        /// <summary>
        /// Owner of the visible tooltip. It is set by both show paths and cleared only when its
        /// owner hides.
        /// </summary>
        private TooltipInvokerBase _currentInvoker;

        private void Awake()
        {
            s_instance = this;
        }

        public static float ShowDelay => s_instance.showDelay;
        public static float HideDelay => s_instance.hideDelay;
        public static bool FollowMouseOnHover => s_instance.followMouseOnHover;

        public static void SetTooltipPosition(Vector2 position)
        {
            s_instance.SetTooltipPanelPosition(position);
        }
        
        /// <summary>
        /// Always returns true, so the base invoker marks its tooltip as on.
        /// </summary>
        public static bool ShowTooltip(TooltipInvokerBase invoker)
        {
            s_instance.ShowTooltipPanel(invoker);
            return true;
        }

        public static void ShowTooltip(TooltipInvokerBase invoker, string text, Sprite image, string shortcutName, bool showShortcurts)
        {
            s_instance.ShowTooltipPanelAsync(invoker, text, image, shortcutName, showShortcurts);
        }

        public static void HideTooltip(TooltipInvokerBase invoker)
        {
            s_instance.HideTooltipPanel(invoker);
        }
        
        public static void SetTooltipText(TooltipInvokerBase invoker, string text)
        {
            s_instance.SetTooltipPanelText(invoker, text);
        }

        public static void SetTooltipShortcut(TooltipInvokerBase invoker, string shortcutName)
        {
            s_instance.SetTooltipPanelShortcut(invoker, shortcutName);
        }
        
        public static void SetTooltipImage(TooltipInvokerBase invoker, Sprite image)
        {
            s_instance.SetTooltipPanelImage(invoker, image);
        }
        
        public static void ShowTooltipShortcuts(TooltipInvokerBase invoker, bool isShown)
        {
            s_instance.ShowKeyboardShortcuts(invoker, isShown);
        }
        
        private void SetTooltipPanelPosition(Vector2 tooltipPosition)
        {
            _panel.SetTooltipPosition(tooltipPosition);
            _panel.ConstrainInScreen();
        }

        private void ShowTooltipPanel(TooltipInvokerBase invoker)
        {
            _currentInvoker = invoker;
            _panel.ShowPanel();
        }
        
        /// <summary>
        /// Empty text and a null image are skipped rather than applied, so the panel keeps whatever
        /// it held for them. The shortcut flag is always set, but shortcut keys load only when a
        /// name is given. Showing comes last, after the content is in place.
        /// </summary>
        private void ShowTooltipPanelAsync(TooltipInvokerBase invoker, string text = null, Sprite image = null, string shortcutName = null, bool showShortcurts = true)
        {
            _currentInvoker = invoker;

            if (!string.IsNullOrWhiteSpace(text))
            {
                _panel.SetTooltipText(text);
            }

            if (image != null)
            {
                _panel.SetTooltipImage(image);
            }

            _panel.SetShowTooltipShortcuts(showShortcurts);

            if (!string.IsNullOrWhiteSpace(shortcutName))
            {
                _panel.SetTooltipShortcut(shortcutName);
            }

            ShowTooltipPanel(invoker);
        }
        
        private void SetTooltipPanelText(TooltipInvokerBase invoker, string text)
        {
            if (_currentInvoker != invoker)
            {
                return;
            }

            _panel.SetTooltipText(text);
        }
        
        private void SetTooltipPanelShortcut(TooltipInvokerBase invoker, string shortcutName)
        {
            if (_currentInvoker != invoker)
            {
                return;
            }

            _panel.SetTooltipShortcut(shortcutName);
        }
        
        private void SetTooltipPanelImage(TooltipInvokerBase invoker, Sprite image)
        {
            if (_currentInvoker != invoker)
            {
                return;
            }

            _panel.SetTooltipImage(image);
        }

        /// <summary>
        /// Example: A shows, then B shows and becomes current. When A's delayed hide arrives, it
        /// returns here and leaves B's tooltip open. The null check on _panel runs the lazy lookup
        /// first.
        /// </summary>
        private void HideTooltipPanel(TooltipInvokerBase invoker)
        {
            if (_currentInvoker != invoker)
            {
                return;
            }

            if (_panel != null)
            {
                _panel.HidePanel();
            }

            _currentInvoker = null;
        }

        private void ShowKeyboardShortcuts(TooltipInvokerBase invoker, bool isShown)
        {
            if (_currentInvoker != invoker)
            {
                return;
            }
        
            _panel.SetShowTooltipShortcuts(isShown);
        }
    }
}
