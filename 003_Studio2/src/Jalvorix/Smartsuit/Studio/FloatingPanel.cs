/*
 * Base for UI panels that register themselves in a shared static list when they wake, so any code
 * can open, close or fetch a panel by its identity. Every visibility change runs in two steps:
 * SetPanelVisibilitySilent activates or deactivates the object and keeps the popup list and
 * blocker in step, then NotifyPanelVisibilityChange calls the virtual hook, raises the public
 * event and refreshes the UI context. A popup panel gets a blocker image that fills the enclosing
 * canvas and sits beneath its other children; a blocking popup dims the screen with it, while a
 * non-blocking one closes when it is clicked. Drag input is only forwarded as events, for hook
 * components to move the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Managers;
using Studio.Scripts.Jalvorix.UI;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using Studio2.Scripts.UI.Elements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Logger = Entities.Abstractions.Helper.Logger;


namespace Jalvorix.Smartsuit.Studio
{
    public abstract class FloatingPanel : InjectableMonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPanel, IPanelContext
    {
        /// <summary>
        /// Applied silently in Start, so the initial state raises no open or close events and does
        /// not refresh the UI context.
        /// </summary>
        public bool DefaultOn = false;
	
        /// <summary>
        /// Get, Open and Close match panels on this value; with duplicates, the panel registered
        /// first wins.
        /// </summary>
        public abstract FloatingPanelIdentity Identity { get; }
	
        public bool ReOrderAble;
	
        [Header("Editor")]
        [SerializeField]
        private bool _isPopup;
        [SerializeField]
        private bool _isBlocking;
        /// <summary>
        /// Created on first popup setup, reused on later openings, and destroyed in OnDestroy
        /// because it is parented to the canvas rather than to this panel.
        /// </summary>
        private GameObject _blocker;
        private UICanvasOrderController _mUiCanvasOrderController;

        public bool AcceptsSnapping = true;
        
        public bool Snap = true;

        private global::Studio.Scripts.Jalvorix.UI.IUIScaler _uiScaler;

        private StudioCanvas _studioCanvas;
        
        protected Serilog.ILogger Logger;

    
        // if panel AcceptsSnapping (it means it can move along other panels) other elements that have snap will attract the panel
        
        private const float BLOCKER_OVERLAY_ALPHA = 0.7f;
        
        
        // Static panel management
        
        private static readonly List<FloatingPanel> s_allPanels             = new List<FloatingPanel>();
        /// <summary>
        /// Popup panels currently shown; the Contains check in SetPanelVisibilitySilent keeps
        /// entries unique.
        /// </summary>
        private static readonly List<FloatingPanel> s_visiblePopupPanels    = new List<FloatingPanel>();
        public static IEnumerable<FloatingPanel> Panels => s_allPanels;
        public static IEnumerable<FloatingPanel> VisiblePopupPanels => s_visiblePopupPanels;

        /// <summary>
        /// Does nothing when no registered panel has the identity.
        /// </summary>
        public static void Open(FloatingPanelIdentity identity)
        {
            FloatingPanel panel = Get(identity);
            if (panel != null)
                panel.SetPanelVisibility(true);
        }
        
        public static void Close(FloatingPanelIdentity identity)
        {
            FloatingPanel panel = Get(identity);
            if (panel != null)
                panel.SetPanelVisibility(false);
        }
        
        public static FloatingPanel Get(FloatingPanelIdentity identity)
        {
            // Linear search in registration order; returns null when nothing matches, for example
            // before the panel's Awake has run.
            return s_allPanels.FirstOrDefault(p => p.Identity == identity);
        }

        public static T Get<T>(FloatingPanelIdentity identity) where T : FloatingPanel	
        {
            // The as cast also gives null when a panel with this identity exists but is of another
            // type.
            return Get(identity) as T;
        }

        public static void OpenGenericPopup(GenericPopups popup)
        {
            // Requires a registered GenericFloatingPanel with the GENERIC_POPUP identity; if none
            // is found the result is null and the next call throws.
            var commonDialogueGenericPopUp = Get<GenericFloatingPanel>(FloatingPanelIdentity.GENERIC_POPUP);
            commonDialogueGenericPopUp.SetTypeAndOpen(popup);
        }
        
        public static void OpenGenericStringInputPopup(GenericStringInputFieldPanelData data)
        {
            // Same precondition as OpenGenericPopup, for a GenericStringInputFloatingPanel with
            // the GENERIC_STRING_INPUT_POPUP identity.
            var commonDialogueStringInputPopUp = Get<GenericStringInputFloatingPanel>(FloatingPanelIdentity.GENERIC_STRING_INPUT_POPUP);
            commonDialogueStringInputPopUp.SetDataAndOpen(data);
        }
        
        
        // events from the Floating panel's game object
        
        public event EventHandler<PointerEventData> onPanelDragBegin;
        public event EventHandler<PointerEventData> onPanelDragEnd;
        public event EventHandler<PointerEventData> onPanelDrag;
        public event EventHandler onPanelClose;
        public event EventHandler onPanelOpen;

        
        // Floating panel interface
        
        public GameObject PanelContext { get; private set; }
        public RectTransform PanelTransform { get; private set; }
        public bool IsVisible { get; private set; }
        
        
        /// <summary>
        /// Explicit interface member that hands IPanel users this component's own GameObject.
        /// </summary>
        UnityEngine.GameObject global::Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared.IPanel.gameObject => base.gameObject;
        
        
        // Unity methods
        
        private UICanvasOrderController _uiCanvasOrderController
        {
            get
            {
                // The scene search repeats on each access while no controller exists; BringToTop
                // and SendToBack then skip the call through the null-conditional operator.
                if (_mUiCanvasOrderController == null)
                {
                    _mUiCanvasOrderController = FindObjectOfType<UICanvasOrderController>();
                }

                return _mUiCanvasOrderController;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // The logger is created here, so derived classes can use Logger only after calling
            // base.Awake.
            Logger = Entities.Abstractions.Helper.Logger.GetLogger<FloatingPanel>().WithUnityContext(this);
            PanelTransform = this.GetRectTransform();
            // Registering in Awake lets hooks find the panel with Get from their Start and Update.
            s_allPanels.Add(this);
            // ConstrainInScreen relies on this scaler to turn rect sizes into screen pixels.
            _uiScaler = UIScaler.instance;
        }

        protected virtual void Start()
        {
            if (Identity == FloatingPanelIdentity.LIVE_PANEL)
            {
                // A zero sizeDelta makes the live panel's size equal to its anchor area.
                PanelTransform.sizeDelta = new Vector2(0, 0);
            }
            
            transform.localScale = Vector3.one;
            // Even silently, a popup with DefaultOn is still added to the visible list, brought to
            // top and given its blocker.
            SetPanelVisibilitySilent(DefaultOn);
        }
        
        protected virtual void OnDestroy()
        {
            s_allPanels.Remove(this);

            if (_blocker != null)
            {
                // The blocker lives under the canvas, not under this panel, so destroying the
                // panel alone would leave it behind.
                Destroy(_blocker);
            }
        }
        
        /// <summary>
        /// Runs before the onPanelOpen event, so overrides finish before outside listeners react.
        /// </summary>
        protected virtual void OnPanelOpen()
        {
        }

        /// <summary>
        /// Runs before the onPanelClose event, matching the order used on open.
        /// </summary>
        protected virtual void OnPanelClose()
        {
        }

        public bool GetIsPopup()
        {
            return _isPopup;
        }

        protected void SetIsPopup(bool value)
        {
            _isPopup = value;
        }

        /// <summary>
        /// Only popups get a blocker; every call updates its parent, colour, click handler and
        /// stretch again, so mode changes made by ConvertToBlocking or ConvertToNonBlocking take
        /// effect here.
        /// </summary>
        private void SetupAsPopup()
        {
            if (_isPopup != true)
            {
                return;
            }

            if (_blocker == null)
            {
                _blocker = new GameObject("Blocker");
            }

            _blocker.SetActive(true);
            // The search starts at the panel's parent, so the blocker goes to the canvas enclosing
            // that parent.
            _blocker.transform.SetParent(transform.parent.GetComponentInParent<Canvas>().transform);

            if (_blocker.TryGetComponent<Image>(out var blockerImage) == false)
            {
                blockerImage = _blocker.AddComponent<Image>();
            }

            // Blocking popups dim the canvas at 70% black; non-blocking ones keep a fully
            // transparent image that still receives clicks.
            blockerImage.color = new(0, 0, 0, _isBlocking ? BLOCKER_OVERLAY_ALPHA : 0);

            // Adds derived class for click back to the element to toggle popup normally.
            
            if (_isBlocking == false 
                && _blocker.TryGetComponent<BlockerClickingBehaviour>(out _) == false)
            {
                // Added only when missing, so opening the popup again never stacks extra close
                // handlers.
                var blockerClicking = _blocker.AddComponent<BlockerClickingBehaviour>();

                blockerClicking.onClick += (caller, e) => { CloseFloatingPanel(); };
            }

            // Anchors from 0 to 1 with zero offsets stretch the blocker over the whole canvas; as
            // first sibling it draws under every other child and gets only clicks those children
            // miss.
            var blockerRectTransform = _blocker.GetRectTransform();

            blockerRectTransform.anchorMax = Vector2.one;
            blockerRectTransform.anchorMin = Vector2.zero;
            blockerRectTransform.offsetMax = Vector2.zero;
            blockerRectTransform.offsetMin = Vector2.zero;
            blockerRectTransform.localScale = Vector3.one;
            blockerRectTransform.SetAsFirstSibling();
        }

        /// <summary>
        /// State is set before notifying, so handlers already see the new IsVisible.
        /// </summary>
        public void SetPanelVisibility(bool isVisible)
        {
            SetPanelVisibilitySilent(isVisible);
            NotifyPanelVisibilityChange(isVisible);
        }
        
        /// <summary>
        /// There is no check for an actual change, so closing a panel that is already closed still
        /// raises the close events.
        /// </summary>
        protected void NotifyPanelVisibilityChange(bool isVisible)
        {
            if (isVisible)
            {
                OnPanelOpen();
                onPanelOpen?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                OnPanelClose();
                onPanelClose?.Invoke(this, EventArgs.Empty);
            }

            // The UI context is refreshed after every open or close.
            StudioUIManager.uiContextManager.UpdateUiContext();
        }
        
        protected void SetPanelVisibilitySilent(bool isVisible)
        {
            IsVisible = isVisible;
            gameObject.SetActive(isVisible);
            if (_isPopup)
            {
                if (isVisible)
                {
                    if(!s_visiblePopupPanels.Contains(this))
                        s_visiblePopupPanels.Add(this);
                    // The panel's canvas is raised before the blocker is placed inside it.
                    BringToTop();
                    SetupAsPopup();
                }
                else
                {
                    s_visiblePopupPanels.Remove(this); 
                    _blocker?.SetActive(false);
                    // On hide the panel moves to the canvas enclosing its current parent, which
                    // undoes reparenting such as FloatingPanelHookHierarchy.GrabControl.
                    PanelTransform.SetParent(PanelTransform.parent.GetComponentInParent<Canvas>().transform);
                }
            }
        }

        public void OpenFloatingPanel()
        {
            SetPanelVisibility(true);
        }

        public void CloseFloatingPanel()
        {
            SetPanelVisibility(false);
        }

        public void ToggleOpenCloseFloatingPanel()
        {
            // Flips the current IsVisible and goes through the full notifying path.
            SetPanelVisibility(IsVisible == false);
        }

        /// <summary>
        /// Overridable; the base version always closes.
        /// </summary>
        public virtual void TryClosingFloatingPanel()
        {
            CloseFloatingPanel();
        }

        public virtual void SetPanelVisibilityWithContext(GameObject context, bool state)
        {
            // The context is stored before the visibility change so open or close handlers can
            // read it, and it stays set after closing.
            PanelContext = context;
            SetPanelVisibility(state);
        }

        public void ConvertToBlocking()
        {
            _isBlocking = true;
            // The click-to-close component is removed at once, so the blocker stops closing the
            // panel straight away.
            if (_blocker != null && _blocker.TryGetComponent<BlockerClickingBehaviour>(out var blockerClicking))
                DestroyImmediate(blockerClicking);
            // A hidden panel keeps only the new flag; SetupAsPopup applies it on the next open.
            if (!IsVisible) return; 
            SetupAsPopup();
        }
        
        public void ConvertToNonBlocking()
        {
            _isBlocking = false;
            if (!IsVisible) return; 
            // SetupAsPopup makes the overlay transparent again and adds the click-to-close
            // component if it is missing.
            SetupAsPopup();
        }
        
        [ContextMenu("Bring to top")]
        public void BringToTop()
        {
            if (!_studioCanvas)
            {
                // Includes inactive parents and caches the result for later calls.
                _studioCanvas = GetComponentInParent<StudioCanvas>(true);
            }
            
            // Reorders the whole StudioCanvas holding this panel, not the panel among its
            // siblings.
            _uiCanvasOrderController?.BringToFront(_studioCanvas);
        }
        
        public void SendToBack()
        {
            if (!_studioCanvas)
            {
                _studioCanvas = GetComponentInParent<StudioCanvas>(true);
            }

            _uiCanvasOrderController?.SendToBack(_studioCanvas);
        }
        
        
        
        // ========================================= Events ==========================================
        public void OnBeginDrag(PointerEventData eventData)
        {
            onPanelDragBegin?.Invoke(this, eventData);
        }

        // Called by Unity Event system when dragging object
        // Drag is handled by FloatingPanelHook, we this method
        // only to send messages to hook
        public void OnDrag(PointerEventData eventData)
        {
            onPanelDrag?.Invoke(this, eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            onPanelDragEnd?.Invoke(this, eventData);
        }

        // Called by events sent to system
        public void OnPointerDown(PointerEventData eventData)
        {
            // Any press on the panel raises its canvas above the others.
            BringToTop();
        }

        public void Rebuild()
        {
            // Forces layout now, so rect sizes are current before code that measures or positions
            // the panel.
            LayoutRebuilder.ForceRebuildLayoutImmediate(PanelTransform);
        }

        /// <summary>
        /// Pushes a visible panel back onto the screen. Example: width 200, scale factor 1, pivot x
        /// 0.5, position x 50 gives left = -50, so xNudge = 50 and the left edge lands on 0.
        /// </summary>
        public void ConstrainInScreen()
        {
            if (!IsVisible)
            {
                return;
            }

            var panelPivot = PanelTransform.pivot;
            var panelPosition = PanelTransform.position;

            // The rect size is in canvas units; the scale factor turns it into screen pixels so it
            // can be compared with Screen.width and Screen.height.
            var panelSize = PanelTransform.rect.size * _uiScaler.GetScaleFactor();
            var panelLeft = panelPosition.x - panelSize.x * panelPivot.x;
            var panelRight = panelPosition.x + panelSize.x * (1 - panelPivot.x);
            var panelBottom = panelPosition.y - panelSize.y * panelPivot.y;
            var panelTop = panelPosition.y + panelSize.y * (1 - panelPivot.y);

            var xNudge = 0.0f;
            xNudge = panelLeft < 0 ? -panelLeft : xNudge;
            // When a panel overflows both sides, this later check wins and the right edge is
            // aligned.
            xNudge = panelRight > Screen.width ? Screen.width - panelRight : xNudge;

            var yNudge = 0.0f;
            yNudge = panelBottom < 0 ? -panelBottom : yNudge;
            yNudge = panelTop > Screen.height ? Screen.height - panelTop : yNudge;

            if (!Mathf.Approximately(xNudge, 0) || !Mathf.Approximately(yNudge, 0))
            {
                // The move happens only when a nudge is non-zero, and it also sets z to 0.
                PanelTransform.position = new Vector3(PanelTransform.position.x + xNudge, PanelTransform.position.y + yNudge, 0);
            }
        }

        [ContextMenu("Find Hook")]
        public void FindHook()
        {
        }
    }
}
