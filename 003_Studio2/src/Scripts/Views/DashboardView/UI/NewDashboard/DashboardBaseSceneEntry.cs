/*
 * Abstract list entry for one scene that uses the scene's name as its view name. Callers push in a
 * thumbnail texture, which is turned into a sprite on the attached image; when it can't be, the
 * entry flags that a fallback should be shown. Unity adds the required context menu component
 * automatically.
 */
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Assets.Studio2.Scripts.Models;
using JalvorixSession.models;
using Studio2.Scripts.Views.ContextMenuView;
using Studio2.Scripts.Utilities;
using UnityEngine;
using UnityEngine.UI;


namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    [RequireComponent(typeof(RightClickContextMenu))]
    public abstract class DashboardBaseSceneEntry : DataViewEntryWithProperty<RmpScene>
    {
        [SerializeField]
        private Image _thumbnailImage;

        protected override string ViewName => SceneName;

        public void SetSceneThumbnail(Texture2D sceneThumbnail)
        {
            // A missing image reference or a null texture leaves the current sprite untouched and
            // only sets the fallback flag.
            if (_thumbnailImage != null && sceneThumbnail != null)
            {
                _thumbnailImage.sprite =
                    Sprite.Create(sceneThumbnail, new Rect(0, 0, sceneThumbnail.width, sceneThumbnail.height),
                        Vector2.zero);
                _thumbnailImage.preserveAspect = true;
                _thumbnailImage.color = Color.white;
                ShowFallbackThumbnail = false;
            }
            else
            {
                ShowFallbackThumbnail = true;
            }
                
            // Raised in both branches so bound views always re-read ShowFallbackThumbnail.
            RaiseOnValueChanged();
        }

        public bool ShowFallbackThumbnail { get; private set; } 

        public string SceneName => value.name;

    }
}
