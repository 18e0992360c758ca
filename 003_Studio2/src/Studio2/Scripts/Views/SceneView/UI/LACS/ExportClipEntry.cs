/*
 * Shows one clip in an export selection list. Its warning flag and text follow the clip's
 * exportability and are refreshed each time the clip reports an update. The user can also remove
 * the clip from the export set through this entry.
 */
using System;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS
{
    public class ExportClipEntry : SelectedListDataViewEntryWithProperty<UIClip>
    {
        protected override void OnEntryStart()
        {
            base.OnEntryStart();

            // Subscribed on start and removed on destroy, so the clip does not keep calling a
            // destroyed entry.
            value.onValueUpdated += Clip_onValueUpdated;

            UpdateUI();
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();

            value.onValueUpdated -= Clip_onValueUpdated;
        }

        void Clip_onValueUpdated(object sender, EventArgs e)
        {
            UpdateUI();
        }

        public void UpdateUI()
        {
            // The warning shows exactly when the clip cannot be exported. RaiseOnValueChanged then
            // lets the bound view redraw.
            ShowWarning = !value.CanExport;
            WarningText = value.CannotExportReason;
            RaiseOnValueChanged();
        }

        protected override string ViewName => value.Name;
        public override string displayName => value.Name;
        public bool IsSelected => isSelected;
        public bool ShowWarning { get; private set; }
        public string WarningText { get; private set; }

        public void RemoveClipFromExports()
        {
            // Clears the clip's export flag. This entry's own selection state is left unchanged.
            value.SetIsSelectedForExport(false);
        }
    }
}
