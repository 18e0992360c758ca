/*
 * Generic instancer specialised to create test entity entries.
 */
using Studio2.Scripts.Models;

namespace Assets.Studio2.Scripts.UI.DragAndDrop.DragAndDropTesting
{
    public class TestEntityInstancer : EntryGenericInstancer<TestEntityDataViewEntry> {}
}
