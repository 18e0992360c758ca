using UnityEngine;

namespace Assets.Studio2.Scripts.Models.Sources
{
    /// <summary>One option of a generic dropdown: the name shown, the id of the object it stands for, and whether
    /// it is locked (shown but not selectable, with its tooltip).</summary>
    public class GenericDropdownOption
    {
        public string Name { get; }
        public string ObjectId { get; }
        public bool IsLocked { get; }
        public string LockedTooltip { get; }
        public Sprite Icon { get; }

        public GenericDropdownOption(string name, string objectId = null, bool isLocked = false, string lockedTooltip = null, Sprite icon = null)
        {
            Name = name;
            ObjectId = objectId;
            IsLocked = isLocked;
            LockedTooltip = lockedTooltip;
            Icon = icon;
        }

        public override bool Equals(object obj) =>
            obj is GenericDropdownOption other && other.Name == Name && other.ObjectId == ObjectId;

        public override int GetHashCode() => (Name, ObjectId).GetHashCode();
    }
}
