/*
 * Builds a palette of selectable color swatches as children of this object and tracks which one is
 * selected. Awake creates one option from the prefab for each entry of ACTOR_PROFILE_COLORS,
 * colors it through StudioColorManager and subscribes to its onSelect; OnDestroy removes those
 * subscriptions. A click, SetRandomColor and SetSelectedColorElementOnEdit each walk the whole
 * list and set every option's selected flag. Only the first two store currentColor, and
 * onColorSelected is raised after a click and, on request, after a random pick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    public class ActorProfileColorStageManager : MonoBehaviour
    {
        [SerializeField]
        private GameObject colorOptionPrefab;

        public event EventHandler<Color> onColorSelected;

        public Color currentColor { get; private set; }

        /// <summary>
        /// The order of this array is the order in which the swatches are instantiated as children.
        /// </summary>
        private static readonly global::Studio2.Scripts.UI.ColorManagement.StudioColorTags[] ACTOR_PROFILE_COLORS = new global::Studio2.Scripts.UI.ColorManagement.StudioColorTags[]
        {
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile01,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile02,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile03,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile04,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile05,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile06,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile07,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile08,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile09,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile10,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile11,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile12,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile13,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile14,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile15,
            global::Studio2.Scripts.UI.ColorManagement.StudioColorTags.ActorProfile16,
        };

        /// <summary>
        /// Filled only in Awake, and every other method iterates it, so calls made before Awake see
        /// an empty palette.
        /// </summary>
        private List<ActorProfileColorOption> actorProfileColorOptions = new List<ActorProfileColorOption>();

        private void Awake()
        {
            foreach (var studioColorTags in ACTOR_PROFILE_COLORS)
            {
                // Each swatch is parented to this transform, so Unity destroys the swatches
                // together with this object.
                var colorOptionObject = Instantiate(colorOptionPrefab, transform);
                var colorOption = colorOptionObject.GetComponent<ActorProfileColorOption>();
                colorOption.SetColor(StudioColorManager.GetColor(studioColorTags));
                colorOption.onSelect += ActorProfileColorOption_onSelect;
                actorProfileColorOptions.Add(colorOption);
            }
        }

        private void OnDestroy()
        {
            foreach (var actorProfileColorOption in actorProfileColorOptions)
            {
                actorProfileColorOption.onSelect -= ActorProfileColorOption_onSelect;
            }
        }

        private void ActorProfileColorOption_onSelect(object sender, EventArgs e)
        {
            // The sender is cast directly, so a sender that is not an ActorProfileColorOption
            // throws. Matching is by GameObject: the clicked swatch is selected and every other
            // one is cleared.
            var colorSelector = (ActorProfileColorOption)sender;
            foreach (var actorProfileColorOption in actorProfileColorOptions)
            {
                if (colorSelector.gameObject == actorProfileColorOption.gameObject)
                {
                    currentColor = actorProfileColorOption.currentColor;
                    actorProfileColorOption.SetSelected(true);
                }
                else
                {
                    actorProfileColorOption.SetSelected(false);
                }
            }

            // Raised after the flags are updated. If no listed swatch matched the sender,
            // currentColor keeps its previous value and that value is sent.
            onColorSelected?.Invoke(this, currentColor);
        }

        public Color SetRandomColor(bool invokeColorSelected = false)
        {
            foreach (var actorProfileColorOption in actorProfileColorOptions)
            {
                actorProfileColorOption.SetSelected(false);
            }

            // Unity's integer Random.Range excludes the upper bound, so with sixteen options the
            // index is 0 to 15. With an empty list it returns 0 and the indexing below throws.
            var randomIndex = UnityEngine.Random.Range(0, actorProfileColorOptions.Count);
            actorProfileColorOptions[randomIndex].SetSelected(true);
            currentColor = actorProfileColorOptions[randomIndex].currentColor;

            // With the default false, listeners are not told about the pick, but the selection and
            // currentColor change either way.
            if (invokeColorSelected)
            {
                onColorSelected?.Invoke(this, currentColor);
            }

            return currentColor;
        }

        /// <summary>
        /// Matches swatches with Color ==, so a color that matches no swatch leaves all of them
        /// cleared; currentColor is not touched here.
        /// </summary>
        public void SetSelectedColorElementOnEdit(Color color)
        {
            foreach (var actorProfileColorOption in actorProfileColorOptions)
            {
                if (actorProfileColorOption.currentColor == color)
                {
                    actorProfileColorOption.SetSelected(true);
                }
                else
                {
                    actorProfileColorOption.SetSelected(false);
                }
            }
        }
    }
}
