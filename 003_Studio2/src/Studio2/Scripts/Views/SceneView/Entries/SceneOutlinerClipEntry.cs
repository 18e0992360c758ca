/*
 * Presents a UIClip as a row in the scene outliner, exposing its name, icons, coil marker and
 * export-selection state for the view to bind to, and announcing changes through
 * RaiseOnValueChanged. When the row starts, it selects itself if its clip is already the active
 * clip. The export toggle shows only while the owning view has called SetIsExportPanelOpen(true).
 */
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.Entries
{
    public class SceneOutlinerClipEntry : SceneOutlinerEntry
    {
        /// <summary>
        /// The value cast to UIClip. Every member that reads valueCast assumes the bound value is a
        /// UIClip, because the as cast gives null for any other type.
        /// </summary>
        private UIClip                  valueCast    => value as UIClip;
        public  string                  Name         => value.Name;
        public  string                  SelectForExportToggleTooltipText
        {
            get
            {
                // The text follows the current export selection, so it describes what the next
                // click of the toggle will do.
                return IsSelectedForExport ? "Remove from exported clips" : "Add to exported clips";;
            }
        }
        public  bool                    IsExportToggleVisible { get; private set; }
        public  bool                    IsSelectedForExport => valueCast.IsSelectedForExport;
        public  bool                    IsClipActive        => valueCast.IsActiveClip;
        public  bool                    IsRecordedUsingCoil => valueCast.IsRecordedUsingCoil;
        /// <summary>
        /// The left icon area is needed whenever the active-clip marker or the export toggle is
        /// showing.
        /// </summary>
        public  override bool           HasIconsLeft        => IsClipActive || IsExportToggleVisible;
        /// <summary>
        /// Passes false for both GetIconColor flags, so the coil icon does not change colour with
        /// the row's state.
        /// </summary>
        public  Color                   CoilIconColor       => GetIconColor(false, false);
        public  Sprite                  Icon                => value.Icon;
        public  Sprite                  CoilSprite          => global::Studio2.Scripts.Utilities.InputDeviceUtilities.GetInputDeviceTypeIcon(DeviceLibrary.InputDeviceTypes.COIL_PRO, SpriteSizes.SMALL);

        protected override void OnEntryStart()
        {
            base.OnEntryStart();

            // Selecting the row at start keeps the outliner selection in step with a clip that was
            // already active when the row was built.
            if (valueCast.IsActiveClip)
                SetSelected(true);

            // Raised once at start so bindings read the initial flags.
            RaiseOnValueChanged();
        }

        public override void SetEntryParameters()
        {
            canBeRenamed = true;
            canBeSelected = true;
            IsDragAndDropSender = true;
            IsDragAndDropReceiver = false;
            HasContextMenu = true;
            CanHaveChildren = false;
            entryCanBeDoubleClicked = true;
        }
        
        public override void SetupDragAndDropSender()
        {
            base.SetupDragAndDropSender();
            // The drag payload is built from arguments that the clip supplies.
            dragAndDropSender.Initialize(valueCast.SenderInitializationArgs);
        }

        public void SetIsExportPanelOpen(bool isExportPanelOpen)
        {
            IsExportToggleVisible = isExportPanelOpen;
            // Raised so HasIconsLeft and the toggle's visibility are evaluated again.
            RaiseOnValueChanged();
        }

        public void ExitClipEditMode()
        {
            ScenePresenter.instance.DeselectActiveClip();
        }

        protected override UIColorTags GetOverrideBackgroundColorTag()
        {
            // Only the row of the presenter's active clip gets the isolation-mode background; all
            // other rows keep the base colour tag.
            return ScenePresenter.instance.ActiveUIClip == valueCast ? UIColorTags.IsolationMode : base.GetOverrideBackgroundColorTag();
        }

        public void ToggleSelectionForExport()
        {
            // The export flag lives on the UIClip, and IsSelectedForExport reads it back from
            // there. This method raises no change itself.
            valueCast.ToggleIsSelectedForExport();
        }
    }
}
