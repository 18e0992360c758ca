/*
 * Outliner row for a UICoilDevice that can be selected and can open a context menu, but cannot be
 * renamed, dragged or double-clicked.
 */
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.Entries
{
    public class SceneOutlinerGlobalPositionDeviceEntry : SceneOutlinerEntry
    {
        private UICoilDevice    _valueCast => value as UICoilDevice;
        public  string          Name => value.Name;
        public  Sprite          Icon => value.Icon;
        public  bool            IsCoilConnected => _valueCast.IsLive;
        /// <summary>
        /// The label and icon pass !IsLive as the second colour flag, so both colours change when
        /// the device stops being live.
        /// </summary>
        public  override Color  LabelColor => GetLabelColor(false, !_valueCast.IsLive);
        public  override Color  IconColor => GetIconColor(false, !_valueCast.IsLive);

        public override void SetEntryParameters()
        {
            canBeRenamed = false;
            canBeSelected = true;
            IsDragAndDropSender = false;
            IsDragAndDropReceiver = false;
            HasContextMenu = true;
            CanHaveChildren = false;
            entryCanBeDoubleClicked = false;
        }
    }
}
