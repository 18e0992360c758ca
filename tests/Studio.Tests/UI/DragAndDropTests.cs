/*
 * Tests drag and drop from one sender carrying a character and entity flags. There are three
 * receivers: a character slot, a clip list and a 3D viewport. Receiver captures each receiver's
 * last delivered event, and Field reads private fields by reflection. The test checks highlighting
 * and the drag cursor during a drag, then delivery on drop over the slot. A drop with no hovered
 * receiver delivers nothing, while hovering the viewport delivers an ENTITY operation. The finally
 * block resets the static cursor state.
 */
using System.Reflection;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Entities;
using Studio.Tests.Support;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.UI
{
    public class DragAndDropTests : UnityScene
    {
        static object Field(object target, string name) => target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        DragAndDropReceiverBase Receiver<T>(DragAndDropObjectType accepts, out DragAndDropOperationEventArgs[] received) where T : DragAndDropReceiverBase
        {
            var receiver = Create<T>(r => r.SetReceiverValidTypes(accepts));
            receiver.Initialize();
            // A one-element array holds the received event because a lambda cannot capture an out
            // parameter; the caller reads index 0.
            var box = received = new DragAndDropOperationEventArgs[1];
            receiver.onDragAndDropOperationReceived += (_, e) => box[0] = e;
            return receiver;
        }

        [Fact]
        public void Dragging_a_character_highlights_the_receivers_that_take_it_and_dropping_on_one_hands_it_over()
        {
            var manager = Create<DragAndDropManager>(m =>
            {
                m.gameObject.AddComponent<CanvasScaler>();
                m.GetReceiverHighlighterPrefab().AddComponent<Image>();
                // The picked-object indicator is given a follow-mouse behaviour that uses the
                // highlighter prefab's Image.
                Set(((GameObject)Field(m, "pickedObjectIndicatorPrefab")).AddComponent<DragAndDropFollowMouseBehaviour>(), "image", m.GetReceiverHighlighterPrefab().GetComponent<Image>());
            });
            var sender = Create<DragAndDropSender>(s => ((RectTransform)s.transform).sizeDelta = new Vector2(100, 20));
            var character = new Entity("Character");
            sender.Initialize(DragAndDropObjectType.CHARACTER | DragAndDropObjectType.ENTITY, character: character);
            var slot = (DragAndDropReceiverUI)Receiver<DragAndDropReceiverUI>(DragAndDropObjectType.CHARACTER, out var toSlot);
            var clips = Receiver<DragAndDropReceiverUI>(DragAndDropObjectType.CLIP, out _);
            var viewport = Receiver<DragAndDropReceiver3D>(DragAndDropObjectType.ENTITY, out var toViewport);
            var data = new PointerEventData(EventSystem.current);
            try
            {
                sender.OnBeginDrag(data);
                PlayerLoop.Tick();
                // Only receivers that accept one of the sender's flags get a highlight: the slot
                // shows alpha 0.1, while the CLIP receiver gets no Image.
                var highlight = slot.GetComponentInChildren<Image>();
                Assert.Equal(0.1f, highlight.color.a, 3);
                Assert.Null(clips.GetComponentInChildren<Image>());
                Assert.Equal(MouseCursorState.DRAG_AND_DROP_DRAGGING, StudioMouseCursorManager.currentState);
                // The indicator copies the sender's size of 100 by 20.
                Assert.Equal(new Vector2(100, 20), ((RectTransform)manager.GetComponentInChildren<DragAndDropFollowMouseBehaviour>().transform).sizeDelta);
                slot.OnPointerEnter(data);
                // Hovering the slot raises its highlight alpha to 0.3.
                Assert.Equal(0.3f, highlight.color.a, 3);
                sender.OnEndDrag(data);
                // The drop reports CHARACTER, the flag shared by the sender and the slot. The drag
                // then ends and the highlight is hidden.
                Assert.Equal((sender, DragAndDropObjectType.CHARACTER), (toSlot[0].sender, toSlot[0].operationType));
                Assert.Same(character, toSlot[0].sender.CharacterObjectToSend);
                Assert.False(manager.IsDragging || highlight.gameObject.activeSelf);

                sender.OnBeginDrag(data);
                sender.OnEndDrag(data);
                Assert.Null(toViewport[0]);
                sender.OnBeginDrag(data);
                // OnMouseEnter is private, so it is called by reflection to hover the 3D receiver.
                typeof(DragAndDropReceiver3D).GetMethod("OnMouseEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(viewport, null);
                sender.OnEndDrag(data);
                Assert.Equal(DragAndDropObjectType.ENTITY, toViewport[0].operationType);
            }
            finally { StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT); }
        }
    }
}
