/*
 * Cycles a target RectTransform through a list of named height presets, where a preset can also
 * hide the target entirely. After each change it forces this object's layout to rebuild. Start
 * applies the initial preset, ToggleHeight steps to the next one with wraparound, and
 * SetVariantHeight edits a preset's height by name.
 */
namespace Assets.Studio2.Scripts.UI
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class ElementHeightToggler : MonoBehaviour
    {
        [SerializeField]
        private List<HeightVariant> heightVariants;

        [SerializeField]
        private int startIndex = 1;

        private int currentIndex;

        [SerializeField]
        private RectTransform targetRectTransform;

        private void Start()
        {
            // An out-of-range startIndex leaves currentIndex at 0. The list must hold at least one
            // variant, or the lookup throws.
            if (startIndex >= 0 && startIndex < heightVariants.Count)
            {
                currentIndex = startIndex;
            }
            SetHeight(heightVariants[currentIndex]);
        }

        public void ToggleHeight()
        {
            currentIndex++;
            // With three variants, index 2 wraps to 0.
            currentIndex %= heightVariants.Count;
            SetHeight(heightVariants[currentIndex]);
        }

        public void SetVariantHeight(string variantName, float height)
        {
            foreach (var variant in heightVariants)
            {
                // Only the first variant with that name changes. Its new height shows only the
                // next time that variant is applied.
                if (variant.name == variantName)
                {
                    variant.height = height;
                    return;
                }
            }
        }

        private void SetHeight(HeightVariant variant)
        {
            if (variant.collapsed)
            {
                targetRectTransform.gameObject.SetActive(false);
            }
            else
            {
                var size = targetRectTransform.sizeDelta;
                size.y = variant.height;
                var scrollRect = targetRectTransform.GetComponent<ScrollRect>();
                // When the target has a ScrollRect, the height is capped at its content height if
                // that is positive. A 400 preset over 250 of content gives 250.
                if (scrollRect != null && scrollRect.content.sizeDelta.y > 0)
                {
                    size.y = Mathf.Min(variant.height, scrollRect.content.sizeDelta.y);
                }
                targetRectTransform.sizeDelta = size;
                targetRectTransform.gameObject.SetActive(true);
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        }
    }

    [System.Serializable]
    public class HeightVariant
    {
        public string name;
        public float height;
        public bool collapsed;

        public HeightVariant(string name, float height, bool collapsed)
        {
            this.name = name;
            this.height = height;
            this.collapsed = collapsed;
        }
    }
}
