/*
 * Test list entry for an Entity that makes itself draggable: when the entry starts, it gives its
 * sender the entity and then initializes it, so drops deliver this entity.
 */
using Entities;

namespace Assets.Studio2.Scripts.UI.DragAndDrop.DragAndDropTesting
{
    public class TestEntityDataViewEntry : DataViewEntryWithProperty<Entity>
    {
        protected override string ViewName => value.name;
        [UnityEngine.SerializeField] private DragAndDropSender dndSender;
        public string EntryName => value.name;
        public string EntryGuid => value.guid.ToString();

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            dndSender.SetEntityObject(value);
            dndSender.Initialize();
        }
    }
}
