/*
 * Outliner row for a UILiveInput that exposes its live, pairing, saving and coil-attachment state
 * for binding, and colours its label and icon by whether an actor is paired. Renaming follows the
 * input's CanBeRenamed: it is read when the parameters are set and read again each time the input
 * raises onCanBeRenamedUpdated. That handler is added in OnEntryStart and removed in
 * OnEntryDestroyed.
 */
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.Entries
{
    public class SceneOutlinerLiveInputEntry : SceneOutlinerEntry
    {
        public string                  Name               => value.Name;
        public override string         TooltipText        => Name;
        public bool                    IsSavingNewName     => _valueCast.IsSavingNewName;
        public bool                    IsPaired           => _valueCast.HasPairedActor;
        /// <summary>
        /// The colour flag is true when a Coil Pro is attached but sends no signal.
        /// </summary>
        public Color                   PairedCoilColor    => GetAttachedEntryIconColor(!_valueCast.HasAttachedCoilProSignal);
        public bool                    IsLive             => _valueCast.IsLive;
        public bool                    IsAttachedToCoil   => _valueCast.HasAttachedCoilPro;
        public Sprite                  Icon               => value.Icon;
        public override Color          LabelColor => GetLabelColor(IsPaired);
        public override Color          IconColor  => GetIconColor(IsPaired);
        private UILiveInput             _valueCast => value as UILiveInput;

        protected override void OnEntryStart()
        {
            base.OnEntryStart();

            _valueCast.onCanBeRenamedUpdated += ValueCast_onCanBeRenamedUpdated;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();

            _valueCast.onCanBeRenamedUpdated -= ValueCast_onCanBeRenamedUpdated;
        }

        public override void SetEntryParameters()
        {
            // Sets the starting value. ValueCast_onCanBeRenamedUpdated keeps it current after
            // that.
            canBeRenamed = _valueCast.CanBeRenamed;
            canBeSelected = true;
            IsDragAndDropSender = true;
            IsDragAndDropReceiver = false;
            HasContextMenu = true;
            CanHaveChildren = false;
            entryCanBeDoubleClicked = false;
        }

        public override void SetupDragAndDropSender()
        {
            base.SetupDragAndDropSender();
            // The drag payload is built from arguments that the live input supplies.
            dragAndDropSender.Initialize(_valueCast.SenderInitializationArgs);
        }

        private void ValueCast_onCanBeRenamedUpdated(object sender, bool e)
        {
            // Reads the property again instead of using the event argument. No change is raised
            // here.
            canBeRenamed = _valueCast.CanBeRenamed;
        }
    }
}
