/*
 * Works out how many fixed-width children fit side by side across a UI container's current width,
 * then pushes that count to a max-range rule and to listeners. Width changes arrive through a
 * UnityRectTransformCallbacks component on the parent, which is added if missing, and each change
 * triggers a recount. When the inputs are valid, the rule update and the event run only if the new
 * count differs from the cached one. Nothing is counted at construction, so the count stays 0
 * until the first resize callback. Dispose detaches from the callbacks component, but the
 * component itself stays on the parent.
 */
using System;
using System.Linq;
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Helper;
using Serilog;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.Models;
using Studio2.Scripts.Utilities.UnityComponentUtilities;
using Studio2.Scripts.Views.DashboardView;
using UnityEngine;
using UnityEngine.UI;
using Logger = Entities.Abstractions.Helper.Logger;
using Object = UnityEngine.Object;
namespace Studio2.Scripts.UI
{
    public class LimitActiveChildrenInViewport : IDisposable
    {
        /// <summary>
        /// Raised with the new count right after the rule has been updated, in the same recount
        /// that found the change.
        /// </summary>
        public event EventHandler<int> onMaxVisibleChildrenChanged;
        private readonly GameObject _parentContainer;
        private readonly UnityRectTransformCallbacks _parentRectTransformCallbacks;
        private readonly float _childWidth;
        private readonly float _elementsSpacing;
        private float _currentParentWidth = 0;
        /// <summary>
        /// Holds the last count that was pushed out. It starts at 0, so a first valid recount that
        /// also yields 0 raises nothing.
        /// </summary>
        private int _cachedChildrenCountFittingInsideParent = 0;
        private readonly IMaxInstancedElementsRule _rule;
        
        private readonly Serilog.ILogger _logger;

        /// <summary>
        /// Takes the child width from the prefab's LayoutElement and the spacing from the
        /// container's layout group. If either component is missing, MissingComponentException is
        /// thrown before the main constructor runs.
        /// </summary>
        public LimitActiveChildrenInViewport(GameObject parentContainer, GameObject instancePrefab, Transform instancerContainer, IMaxInstancedElementsRule rule = null) :
            this(parentContainer, GetPrefabSourceWidth(instancePrefab), GetContainerSpacing(instancerContainer), rule)
        {
        }

        public LimitActiveChildrenInViewport(GameObject parentContainer, float childWidth, float elementsSpacing, IMaxInstancedElementsRule rule = null)
        {
            _logger = Logger.GetLogger<LimitActiveChildrenInViewport>();
            _parentContainer = parentContainer;
            _rule = rule;
            _childWidth = childWidth;
            _elementsSpacing = elementsSpacing;


            // The width math reads the parent's RectTransform, so a parent without one is rejected
            // up front.
            if (!_parentContainer.TryGetComponent<RectTransform>(out _))
            {
                throw new MissingComponentException("Missing component RectTransform in parent container");
            }

            if (!_parentContainer.TryGetComponent<UnityRectTransformCallbacks>(out _parentRectTransformCallbacks))
            {
                _parentRectTransformCallbacks = parentContainer.AddComponent<UnityRectTransformCallbacks>();
            }
            _parentRectTransformCallbacks.onRectTransformDimensionsChanged += ParentRectTransform_OnDimensionsChanged;
        }

        public void Dispose()
        {
            if (_parentRectTransformCallbacks != null)
            {
                _parentRectTransformCallbacks.onRectTransformDimensionsChanged -= ParentRectTransform_OnDimensionsChanged;
            }
        }

        private static float GetContainerSpacing(Transform instancerContainer)
        {
            if (instancerContainer.TryGetComponent<HorizontalOrVerticalLayoutGroup>(out var layoutGroup))
            {
                return layoutGroup.spacing;
            }

            throw new MissingComponentException("Missing component HorizontalOrVerticalLayoutGroup in instancer container");
        }

        private static float GetPrefabSourceWidth(GameObject instancePrefab)
        {
            if (instancePrefab.TryGetComponent<LayoutElement>(out var layoutElement))
            {
                // Negative minimum widths are clamped, for example -1 becomes 0, so each slot then
                // counts only the spacing.
                return Math.Max(layoutElement.minWidth, 0);
            }
            throw new MissingComponentException("Missing component LayoutElement in instance prefab");
        }

        private void CalculateNumberOfChildrenFittingInParent()
        {
            if (_parentContainer == null)
            {
                throw new NullReferenceException(nameof(_parentContainer));
            }

            var parentWidth = UnityHelper.GetRectTransform(_parentContainer).rect.width;
            // Negative input logs an error and forces the count to 0. This branch skips the cache
            // comparison, so the rule and the event run again on every such resize.
            if (parentWidth < 0 || _childWidth < 0 || _elementsSpacing < 0)
            {
                _logger.Error($"LimitActiveChildrenInViewport: An input value was wrongly negative!\nParent width: {parentWidth}\nChild width: {_childWidth}\nElements spacing: {_elementsSpacing}");
                _cachedChildrenCountFittingInsideParent = 0;
            }
            else
            {
                var maxVisibleChildren = 0;
                // A parent width of zero or a slot width of zero leaves the count at 0 and avoids
                // dividing by zero.
                if (parentWidth != 0 && (_childWidth + _elementsSpacing) != 0)
                {
                    // Each child takes its width plus one spacing. For example, a width of 500
                    // with child 100 and spacing 20 gives floor(500 / 120) = 4.
                    maxVisibleChildren = (int)Mathf.Floor(parentWidth / (_childWidth + _elementsSpacing));
                }

                if (maxVisibleChildren == _cachedChildrenCountFittingInsideParent)
                {
                    return;
                }
                _cachedChildrenCountFittingInsideParent = maxVisibleChildren;
            }
            UpdateMaxFilterRange(_cachedChildrenCountFittingInsideParent);
            onMaxVisibleChildrenChanged?.Invoke(this, _cachedChildrenCountFittingInsideParent);
        }

        private void ParentRectTransform_OnDimensionsChanged(object sender, EventArgs e)
        {
            CalculateNumberOfChildrenFittingInParent();
        }

        private void UpdateMaxFilterRange(int maxRange)
        {
            _rule.UpdateMaxRangeValue(maxRange);
        }
    }
}
