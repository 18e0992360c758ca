/*
 * Floating popup that lists enum values and reports the one picked. SetData links the panel's own
 * list to an external list, and the popup manager is bound to that list once in Awake. While the
 * panel is open it listens for entry selection. A non-null selection raises onEnumSelected and
 * then closes the panel.
 */
using Entities.Abstractions.Generics;
using Studio2.Scripts.Models;
using Jalvorix.Smartsuit.Studio;
using System;
using UnityEngine;

namespace Studio2.Scripts.Views.EnumSelectorView.UI
{
    public class EnumSelectorPanel : PopupFloatingPanelSerializedProperty
    {
        public event EventHandler<Enum> onEnumSelected;
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.ENUM_SELECTOR_VIEW;
        private readonly LinkedEventList<Enum> _datasource = new LinkedEventList<System.Enum>();
        [SerializeField] private EnumSelectorPopUpManager enumSelectorPopUpManager = null;
        protected override void Awake()
        {
            base.Awake();
            // Binding happens once here; SetData later relinks the same list instead of replacing
            // it.
            enumSelectorPopUpManager.SetDataSource(_datasource);
        }
        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            if(PanelContext != null)
            {
                transform.position = PanelContext.transform.position;
                RectTransform ourRectTransform = UnityHelper.GetRectTransform(this);

                // Keeps the panel's own height but takes its width from the context element it is
                // placed over.
                ourRectTransform.sizeDelta = new Vector2(UnityHelper.GetRectTransform(PanelContext).rect.width, ourRectTransform.rect.height);
            }
            // The handler is attached on every open and detached on close, so selections are heard
            // only while the panel is shown.
            enumSelectorPopUpManager.onEntrySelected += EnumSelectorPopUpManager_onEntrySelected;
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();
            enumSelectorPopUpManager.onEntrySelected -= EnumSelectorPopUpManager_onEntrySelected;
        }

        private void EnumSelectorPopUpManager_onEntrySelected(object sender, EnumSelectorEntry e)
        {
            if(e != null)
            {
                SelectEnum(e.value);
            }
        }

        public void SetData(EventList<Enum> data)
        {
            _datasource.LinkTo(data);
            RaiseOnValueChanged();
        }

        public void SelectEnum(Enum e)
        {
            // Listeners are notified before the panel closes.
            onEnumSelected?.Invoke(this, e);
            CloseFloatingPanel();
        }
    }
}
