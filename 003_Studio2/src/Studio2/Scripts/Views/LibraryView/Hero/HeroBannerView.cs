/*
 * Shows a banner with a title, a subtitle and an image, and sizes the aspect ratio fitter to the
 * image's width-to-height ratio. Text and image are set separately.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.LibraryView.Hero
{
    public class HeroBannerView : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField]
        private AspectRatioFitter aspectRatioFitter;
        
        [Header("Main View Data")]
        [SerializeField]
        private RawImage heroImage;
        [SerializeField]
        private TextMeshProUGUI headerTitle;
        [SerializeField]
        private TextMeshProUGUI headerSubtitle;

        public void SetText(string title, string subtitle)
        {
            headerTitle.text = title;
            headerSubtitle.text = subtitle;
        }
        
        public void SetHeroImage(Texture2D publisherHeroImage)
        {
            // A zero width or height is skipped so the division gives no infinity or NaN. The
            // previous ratio then stays. For example, 1920x480 gives 4.
            if(publisherHeroImage.width != 0 && publisherHeroImage.height != 0) 
                aspectRatioFitter.aspectRatio = (float)publisherHeroImage.width / publisherHeroImage.height;
            
            heroImage.texture = publisherHeroImage;
        }
    }
}
