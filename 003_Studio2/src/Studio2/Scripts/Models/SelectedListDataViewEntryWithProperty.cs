/*
 * Base for list-item views that can be selected. SetSelected stores the flag and raises the
 * value-changed notification so bound UI can redraw. RequestSelect raises both the typed and the
 * object selection events, using the entry's own value or, in the protected overload, a given
 * sender and value.
 */
namespace Studio2.Scripts.Models
{
    public abstract class SelectedListDataViewEntryWithProperty<T> : DataViewEntryWithProperty<T>, IEntrySelectable<T>
        where T: class
    {
        public abstract string displayName { get; }
        public bool isSelected { get; protected set; }
        protected override string ViewName => "List item";
        object IEntrySelectable.value => value;

        public virtual void SetSelected(bool select)
        {
            isSelected = select;
            RaiseOnValueChanged();
        }
        public event System.EventHandler<T> onSelectEntryValue;
        public event System.EventHandler<object> onSelectEntryObject;

        public virtual void RequestSelect()
        {
            onSelectEntryValue?.Invoke(this, value);
            onSelectEntryObject?.Invoke(this, value);
        }

        protected void RequestSelect(object sender,
            T selectedValue)
        {
            onSelectEntryValue?.Invoke(sender, selectedValue);
            onSelectEntryObject?.Invoke(sender, selectedValue);
        }
    }
}
