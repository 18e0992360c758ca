/*
 * Feeds the timeline grid shader its width and line spacing. It uses its own copy of the material,
 * and changes are pushed once per frame through a dirty flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    [RequireComponent(typeof(RawImage))]
    public class TimelineGridDrawHelper : MonoBehaviour
    {
        [SerializeField]
        private Material timelineMaterial;

        private float pixelsPerSecond=200;
        
        private float width=1000;

        private bool needsUpdate=true;

        [SerializeField]
        private RawImage rawImage;

        private void Awake()
        {
            // Copying the material keeps these shader values out of the shared material asset.
            timelineMaterial=new Material(timelineMaterial);

            rawImage.material = timelineMaterial;

            needsUpdate = true;
        }

        private void Update()
        {
            // Several updates in one frame lead to a single redraw.
            if (needsUpdate)
            {
                RedrawBackground();
                needsUpdate = false;
            }
        }

        public void UpdateTimelineBackgroundValues(float w,float pps)
        {
            width = w;
            pixelsPerSecond = pps;

            needsUpdate = true;
        }

        public void RedrawBackground()
        {
            // The shader reads these values by the names "pixelsPerSecond" and "width".
            timelineMaterial.SetFloat("pixelsPerSecond", pixelsPerSecond);
            timelineMaterial.SetFloat("width", width);
            
            // we need to refresh the image to actually send the data into the shader
            rawImage.enabled = false;
            rawImage.enabled = true;
        }
    }
}
