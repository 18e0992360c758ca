// Stands in for UnityEngine.EventSystems.EventSystem and UIBehaviour: the current event system holds the
// selected object (telling the old one it is deselected and the new one it is selected) and answers whether the mouse (Input.mousePosition) is over a UI graphic.
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        internal bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        protected override void OnEnable() { if (current == null) current = this; }
        protected override void OnDisable() { if (current == this) current = null; }

        /// <summary>True while a selection change is telling the old and new objects.</summary>
        public bool alreadySelecting { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (alreadySelecting || selected == currentSelectedGameObject) return;
            alreadySelecting = true;
            var data = new BaseEventData(this);
            var previous = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (previous != null) foreach (var h in previous.GetComponents<IDeselectHandler>()) h.OnDeselect(data);
            if (selected != null) foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(data);
            alreadySelecting = false;
        }

        public bool IsPointerOverGameObject()
        {
            var corners = new Vector3[4];
            var mouse = Input.mousePosition;
            return FindObjectsOfType<Graphic>().Any(g => g.isActiveAndEnabled && g.raycastTarget && Contains(g.rectTransform, mouse, corners));
        }

        static bool Contains(RectTransform rt, Vector3 p, Vector3[] corners)
        {
            rt.GetWorldCorners(corners);
            return p.x >= corners[0].x && p.x <= corners[2].x && p.y >= corners[0].y && p.y <= corners[2].y;
        }
    }
}
