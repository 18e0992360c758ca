/*
 * Exposes the configured details panel type to the UI and re-raises the change notification
 * whenever that setting changes. It subscribes in Awake and unsubscribes in OnDestroy.
 */
namespace Studio2.Scripts.Views.DetailsView.UI
{
    public class DetailsPanelView : SerializedPropertyBase
    {
        protected override void Awake()
        {
            base.Awake();
            StudioUIManager.config.detailsPanelType.onValueChanged += DetailsPanelType_onValueChanged;
        }

        private void OnDestroy()
        {
            StudioUIManager.config.detailsPanelType.onValueChanged -= DetailsPanelType_onValueChanged;
        }

        private void DetailsPanelType_onValueChanged(object sender, DetailsPanelType e)
        {
            RaiseOnValueChanged();
        }

        public DetailsPanelType detailsPanelType => (DetailsPanelType)StudioUIManager.config.detailsPanelType;
        /// <summary>
        /// The enum's numeric value, for bindings that switch on an integer.
        /// </summary>
        public int detailsPanelTypeInt => (int)detailsPanelType;
    }
}
