/*
 * Shows one publisher organization on the dashboard, with name and website text taken from its
 * value, a hero image that arrives later through SetHeroImage, and an onSelected event that
 * carries the tile itself.
 */
using System;
using GarmeDor.models;
using Studio2.Scripts.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.LibraryView.DashboardView
{
    public class PublisherTileEntry : DataViewEntryWithProperty<RmpOrganization>
    {
        [SerializeField] GameObject loadingIndicator;
        [SerializeField] AspectRatioFitter publisherImageAspectFitter;

        public event EventHandler<PublisherTileEntry> onSelected;
        
        Texture2D publisherImage;
        protected override string ViewName => value.name;

        /// <summary>
        /// Hides the loading indicator even when the image is null, in which case
        /// ShowPublisherImage becomes false; RaiseOnValueChanged then signals the new state.
        /// </summary>
        public void SetHeroImage(Texture2D imageTexture)
        {
            publisherImage = imageTexture;
            loadingIndicator.SetActive(false);

            // Match the aspect ratio to the texture
            if (imageTexture != null && imageTexture.width != 0 && imageTexture.height != 0)
            {
              publisherImageAspectFitter.aspectRatio  =  (float)(imageTexture.width) / (float)(imageTexture.height);
            }
            
            RaiseOnValueChanged();
        }
        
        public void OnSelected()
        {
            onSelected?.Invoke(this, this);
        }
        
        public string PublisherName => value.name;

        public string PublisherDescription => value.website;
        
        public bool ShowPublisherImage => publisherImage != null;
        
        public Texture2D PublisherImage => publisherImage;
    }
}
