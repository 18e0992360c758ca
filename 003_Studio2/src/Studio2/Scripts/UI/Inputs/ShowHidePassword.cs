/*
 * Toggles whether a password field's text is masked. It starts out hidden. Both setters switch the
 * input's content type between Password and Standard, force the label to redraw and raise a
 * change, so that the bound icon is read again.
 */
using Studio2.Scripts.Managers;
using TMPro;
using UnityEngine;

namespace Assets.Studio2.Scripts.UI.Inputs
{
    public class ShowHidePassword : SerializedPropertyBase
    {
        [SerializeField] private TMP_InputField inputField;
        
        private bool isHidden = true;

        /// <summary>
        /// The hidden icon is shown while the text is masked, and the visible icon otherwise.
        /// </summary>
        public Sprite ShowHideImage => isHidden ? StudioIconManager.Config.generalIcons.inputIcons.togglePasswordVisibilityIcons.hiddenImage : StudioIconManager.Config.generalIcons.inputIcons.togglePasswordVisibilityIcons.visibleImage;
        public Texture2D ShowHideImageTexture2D => ShowHideImage.texture;

        public void ToggleVisibility()
        {
            isHidden = !isHidden;
            UpdateInputFieldVisuals();
        }

        public void SetPasswordIsHidden(bool isHidden)
        {
            this.isHidden = isHidden;
            UpdateInputFieldVisuals();
        }

        private void UpdateInputFieldVisuals()
        {
            inputField.contentType = isHidden ? TMP_InputField.ContentType.Password : TMP_InputField.ContentType.Standard;
            // Forces the existing text to redraw with the new masking immediately.
            inputField.ForceLabelUpdate();

            RaiseOnValueChanged();
        }
    }
}
