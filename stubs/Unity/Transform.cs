// Stands in for UnityEngine.Transform: position, rotation and scale in a parent/child tree. Moving an
// object under an inactive parent (or out from under one) sends OnEnable / OnDisable as Unity does.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentValue;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentValue; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 position
        {
            // Scale is multiplied per axis through lossyScale, so under a rotated parent with
            // uneven scale this can differ from Unity's full matrix.
            get => parentValue == null ? localPosition : parentValue.position + parentValue.rotation * Scaled(parentValue.lossyScale, localPosition);
            set => localPosition = parentValue == null ? value : Scaled(Inverse(parentValue.lossyScale), Quaternion.Inverse(parentValue.rotation) * (value - parentValue.position));
        }
        public Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        public Vector3 lossyScale => parentValue == null ? localScale : Scaled(parentValue.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        static Vector3 Scaled(Vector3 s, Vector3 v) => new Vector3(s.x * v.x, s.y * v.y, s.z * v.z);
        static Vector3 Inverse(Vector3 s) => new Vector3(1 / s.x, 1 / s.y, 1 / s.z);

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentValue) return;
            bool wasActive = gameObject.activeInHierarchy;
            var (p, r) = (position, rotation);
            parentValue?.children.Remove(this);
            parentValue = newParent;
            newParent?.children.Add(this);
            // Only world position and rotation are restored here, while Unity's SetParent with
            // worldPositionStays also keeps the world scale by changing localScale.
            if (worldPositionStays) { position = p; rotation = r; }
            if (wasActive != gameObject.activeInHierarchy) ActivationChanged(!wasActive);
        }

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.Self ? rotation * translation : translation;
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        /// <summary>Turns forward towards the target, keeping up as close to worldUp as it can.</summary>
        public void LookAt(Vector3 target, Vector3 worldUp)
        {
            var f = (target - position).normalized;
            if (f == Vector3.zero) return;
            var r = Vector3.Cross(worldUp, f).normalized;
            if (r == Vector3.zero) r = Vector3.Cross(Vector3.forward, f).normalized;
            var u = Vector3.Cross(f, r);
            float w = (float)System.Math.Sqrt(System.Math.Max(0, 1 + r.x + u.y + f.z)) / 2;
            rotation = w > 1e-4f
                ? new Quaternion((u.z - f.y) / (4 * w), (f.x - r.z) / (4 * w), (r.y - u.x) / (4 * w), w)
                : Quaternion.AngleAxis(180, u);
        }
        public void LookAt(Vector3 target) => LookAt(target, Vector3.up);
        public void LookAt(Transform target) => LookAt(target.position);

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }

        /// <summary>
        /// Every root object gives 0 here, while Unity returns its index among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => parentValue?.children.IndexOf(this) ?? 0;
        public void SetSiblingIndex(int index)
        {
            // Root objects are left as they are here, while Unity reorders them among the scene's
            // roots.
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(Mathf.Clamp(index, 0, parentValue.children.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);

        /// <summary>Sends Awake / OnEnable (or OnDisable) down the subtree whose active state just changed.</summary>
        internal void ActivationChanged(bool nowActive)
        {
            foreach (var c in gameObject.components.ToList())
                if (nowActive) c.Activate(); else c.Deactivate();
            foreach (var child in children.ToList())
                if (child.gameObject.activeSelf) child.ActivationChanged(nowActive);
        }

        internal override bool Runs => false;

        internal virtual void TakeOver(Transform old)
        {
            (localPosition, localRotation, localScale) = (old.localPosition, old.localRotation, old.localScale);
            parentValue = old.parentValue;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var c in children) c.parentValue = this;
        }
    }
}
