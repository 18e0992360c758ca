/*
 * Debug component whose context-menu entries change Name and raise value-changed notifications,
 * after forcing async work onto the calling thread.
 */
using Entities.Abstractions.Generics;
using UnityEngine;

namespace Studio2.Scripts._Investigation
{
    public class ParentSerializedPropertyMonobehaviour : SerializedPropertyBase
    {
        public string Name;

        private int counter;

        [ContextMenu("Update Name")]
        public void UpdateName()
        {
            AsyncThread.ForceRunOnSameThreadForDebugging = true;
            counter++;
            Name = "new Name " + counter;
            // UpdateName raises the notification twice per call, once through each helper;
            // UpdateSameName leaves the counter as it is, so the name repeats, and raises it once.
            Update1();
            Update2();
        }

        [ContextMenu("Update Same Name")]
        public void UpdateSameName()
        {
            AsyncThread.ForceRunOnSameThreadForDebugging = true;
            Name = "new Name " + counter;
            Update1();
        }

        private void Update1()
        {
            RaiseOnValueChanged();
        }

        private void Update2()
        {
            RaiseOnValueChanged();
        }
    }
}
