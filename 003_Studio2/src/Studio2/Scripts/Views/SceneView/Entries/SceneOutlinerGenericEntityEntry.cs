/*
 * Outliner row for a UIGenericEntity that can be renamed, selected, dragged and dropped onto, but
 * has no children and does not react to double-clicks.
 */
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.Entries
{
    public class SceneOutlinerGenericEntityEntry : SceneOutlinerEntry
    {
        private UIGenericEntity     _valueCast => value as UIGenericEntity;
        public  string              Name => _valueCast.Name;
        public  Sprite              Icon => value.Icon;

        public override void SetEntryParameters()
        {
            canBeRenamed = true;
            canBeSelected = true;
            IsDragAndDropSender = true;
            IsDragAndDropReceiver = true;
            HasContextMenu = true;
            CanHaveChildren = false;
            entryCanBeDoubleClicked = false;
        }
    }
}
