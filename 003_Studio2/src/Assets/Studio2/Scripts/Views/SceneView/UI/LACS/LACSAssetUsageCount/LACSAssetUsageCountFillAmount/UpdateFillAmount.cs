/*
 * Sets the fill amount of a serialized UI Image; Unity clamps Image.fillAmount to the 0–1 range.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSAssetUsageCount
{
    public class UpdateFillAmount : MonoBehaviour
    {
        [SerializeField] private Image FillAmountImage;

        public void UpdateImageFillAmount(float fillAmount)
        {
            FillAmountImage.fillAmount = fillAmount;
        }
    }
}
