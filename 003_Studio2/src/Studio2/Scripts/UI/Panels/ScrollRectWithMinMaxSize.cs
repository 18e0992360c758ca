using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI
{
    /// <summary>
    /// This class acts like an autosize, as if the size can not be solved automatically with size filters
    /// This class also regulates a Maximun Size (Width/Height) on a ScrollRect.
    /// </summary>
    [ExecuteInEditMode]
    public class ScrollRectWithMinMaxSize : ScrollRect
    {
        [SerializeField]
        public bool m_hasVerticalConstrain;

        [SerializeField]
        public bool m_hasVerticalMin;

        [SerializeField]
        public float m_verticalMin;

        [SerializeField]
        public bool m_hasVerticalMax;

        [SerializeField]
        public float m_verticalMax;

        [SerializeField]
        public bool m_hasHorizontalConstrain;

        [SerializeField]
        public bool m_hasHorizontalMin;

        [SerializeField]
        public float m_horizontalMin;

        [SerializeField]
        public bool m_hasHorizontalMax;

        [SerializeField]
        public float m_horizontalMax;

        /// <summary>
        /// Used only when a LayoutElement is present. Without one, the RectTransform is sized
        /// directly.
        /// </summary>
        [SerializeField]
        private bool _affectLayoutElement;

        private RectTransform _rectTransform;
        private LayoutElement _layoutElement;
        private UIBehaviourWithEvent _uIBehaviourWithEvent;
        private bool _flagForRedraw;

        /// <summary>
        /// Ensures content carries a UIBehaviourWithEvent and listens to its rect changes.
        /// ExecuteInEditMode makes this run in the editor too, so the component can be added there.
        /// content must be assigned before Awake.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            _rectTransform = transform.GetRectTransform();
            _layoutElement = GetComponent<LayoutElement>();
            if (content.gameObject.TryGetComponent(out UIBehaviourWithEvent uIBehaviourWithEvent))
            {
                _uIBehaviourWithEvent = uIBehaviourWithEvent;
            }
            else
            {
                _uIBehaviourWithEvent = content.gameObject.AddComponent<UIBehaviourWithEvent>();
            }

            _uIBehaviourWithEvent.onRectTransformChanged += UIBehaviourWithEvent_transformChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            if (_uIBehaviourWithEvent != null)
            {
                _uIBehaviourWithEvent.onRectTransformChanged -= UIBehaviourWithEvent_transformChanged;
            }
        }

        /// <summary>
        /// Updated every frame
        /// </summary>
        protected override void LateUpdate()
        {
            // The rebuild is deferred here so several size changes in one frame cause a single
            // mark.
            base.LateUpdate();

            if (_flagForRedraw)
            {
                LayoutRebuilder.MarkLayoutForRebuild(this.GetRectTransform());
                _flagForRedraw = false;
            }
        }

        private void UIBehaviourWithEvent_transformChanged(object sender, EventArgs e)
        {
            CalculateNewScrollRectSize();
        }

        /// <summary>
        /// Calculates a new ScrollRect size, based on MinMax properties
        /// </summary>
        /// <param name="forceChanges">Forces the new scroll rect size</param>
        private void CalculateNewScrollRectSize(bool forceChanges = false)
        {
            // Unconstrained axes keep the current size and are written back unchanged.
            var height = _rectTransform.rect.height;
            var width = _rectTransform.rect.width;

            // Vertical Constrains
            if (m_hasVerticalConstrain)
            {
                var contentHeight = this.content.rect.height;

                // Check if we already calculated this size
                if (!Mathf.Approximately(contentHeight, height) | forceChanges)
                {
                    height = contentHeight;

                    // Min Limiter
                    var limiterMin = m_hasVerticalMin && (contentHeight < m_verticalMin);
                    var limiterMax = m_hasVerticalMax && (contentHeight > m_verticalMax);

                    // We need to constrain to the MIN
                    if (limiterMin)
                    {
                        height = m_verticalMin;
                    }
                    
                    // Max Limiter
                    if (limiterMax)
                    {
                        height = m_verticalMax;
                    }
                }
            }

            // Horizontal Constrains
            if (this.m_hasHorizontalConstrain)
            {
                var contentWidth = this.content.rect.width;

                // Check if we already calculated this size
                if (!Mathf.Approximately(contentWidth, width) | forceChanges)
                {
                    width = contentWidth;

                    // Min Limiter
                    var limiterMin = m_hasHorizontalMin && (contentWidth < m_horizontalMin);
                    var limiterMax = m_hasHorizontalMax && (contentWidth > m_horizontalMax);

                    // We need to constrain to the MIN
                    if (limiterMin)
                    {
                        width = m_horizontalMin;
                    }
                    
                    // Max Limiter
                    if (limiterMax)
                    {
                        width = m_horizontalMax;
                    }
                }
            }

            UpdateScrollRectSize(width, height);
        }

        /// <summary>
        /// Updates the current ScrollRect size, and sets the LayoutElement if any
        /// </summary>
        private void UpdateScrollRectSize(float width, float height)
        {
            // Is using a layout element
            if (_layoutElement != null)
            {
                // This is used for groups that use a flexible size
                // If a layout element is set and the affect flag is activated, we need to set the LayoutElement preferredHeight/Width to change the design
                if (_affectLayoutElement)
                {
                    // With a LayoutElement, only constrained axes get a preferred size. With
                    // _affectLayoutElement off, nothing is resized here.
                    if (this.m_hasHorizontalConstrain)
                    {
                        _layoutElement.preferredWidth = width;
                    }

                    if (this.m_hasVerticalConstrain)
                    {
                        _layoutElement.preferredHeight = height;
                    }
                }
            }
            else
            {
                // Without a LayoutElement both axes are set. Unconstrained axes get their current
                // size.
                _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            }

            // SetDirty updates the ScrollRect now. The layout rebuild itself waits for LateUpdate.
            SetDirty();
            _flagForRedraw = true;
        }

        /// <summary>
        /// Execute from the inspector
        /// OR when someone access it by code
        /// </summary>
        [ContextMenu("Update Size")]
        public void ExecuteUpdateSize()
        {
            // Not forced, so this does nothing when the content already matches the current size.
            CalculateNewScrollRectSize();
        }

        /// <summary>
        /// Execute from the code when we need to force new size
        /// </summary>
        public void ForceExecuteUpdateSize()
        {
            CalculateNewScrollRectSize(true);
        }
    }
}
