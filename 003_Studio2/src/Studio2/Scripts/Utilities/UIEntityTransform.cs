using System;
using System.Numerics;
using EntityTypes.Enums;
using Entities;
using StudioRuntimes;
using StudioRuntimes.TransformHandles;

namespace Studio2.Scripts.Utilities
{
    /// <summary>
    /// Wrapper class for mananing Transform Handles in Transform UI
    /// Generally, usage will look like this:
    ///   UIEntityTransform myPosHandle; // a handle to manage updating the Entity's position in a UI Transform manner
    ///   myPosHandle.TryRequestNewHandle(scene); // gets a handle from TransformHandleFactory for us to manage the numeric values of Entity.Transform. The handle is replaced only if its type changed.
    ///   myPosHandle.UpdateValue(new Vector3(100.0f, 20.0f, 42.0f)); // starts a command on the Entity.Transform.Position handle, which will update the Entity's position if it gets commited
    ///   myPosHandle.SaveValue(); // commits the command, updating the Entity
    ///   myPosHandle.CanChangeAxis(TransformAxis.X); // returns if we should allow a user to make X value changes in the UI based on the result of TryRequestNewHandle()
    ///   myPosHandle.ClearAllValues(); // clears the current handle, and allows the class to be used for another Entity
    /// </summary>
    public struct UIEntityTransform : IEquatable<UIEntityTransform>
    {
        #region Public Properties

        public TransformType Type
        {
            get; private set;
        }

        public Entity Entity
        {
            get; private set;
        }

        public ITransformHandle Handle
        {
            get; private set;
        }

        /// <summary>
        /// Without a handle this reports ALL, while CanChangeAxis reports false for every axis. Use
        /// CanChangeAxis to decide whether an axis may be edited.
        /// </summary>
        public readonly TransformAxis AvailableAxes => Handle?.AvailableAxes ?? TransformAxis.ALL;

        public string IsUnavailableReason
        {
            get; private set;
        }

        /// <summary>
        /// Returns is we were able to fetch a TransformHandle (this is necessary to manage updating the Entity)
        /// </summary>
        public readonly bool IsAvailable => Handle != null;

        /// <summary>
        /// Returns if we can enable UI controls to display what the current value is
        /// </summary>
        public readonly bool IsVisible => IsAvailable || !string.IsNullOrWhiteSpace(IsUnavailableReason);

        #endregion

        #region Public Methods

        /// <summary>
        /// As a struct, each copy is independent. Calling TryRequestNewHandle or ClearAllValues on
        /// a copy leaves the stored value unchanged.
        /// </summary>
        public UIEntityTransform(TransformType type, Entity entity, IStudioScene scene)
        {
            Type = type;
            Entity = entity;
            Handle = null;
            IsUnavailableReason = null;

            TryRequestNewHandle(scene);
        }

        public void TryRequestNewHandle(IStudioScene scene)
        {
            TransformHandleFactory.TryRequestTransformHandle(Entity, Type, scene, out var newHandle, out var isUnavailableReason);

            // An existing handle of the same runtime type is kept and the new one dropped. A null
            // result replaces a non-null handle because the types differ.
            if (Handle is null || Handle.GetType() != newHandle?.GetType()) 
            {
                // new handle is different, so update this data
                Handle = newHandle;
            }

            // The reason is always overwritten, even when the old handle is kept.
            IsUnavailableReason = isUnavailableReason;
        }

        public void ClearAllValues()
        {
            Type = 0;
            Entity = null;
            Handle = null;
            IsUnavailableReason = null;
        }

        public readonly Vector3 GetValue()
        {
            return Handle?.GetCurrentValue() ?? default;
        }

        public readonly void UpdateValue(Vector3 newValue)
        {
            // Requires IsAvailable; a null Handle throws here.
            Handle.UpdateContinuous(newValue);
        }

        public readonly void SaveValue()
        {
            Handle.Commit();
        }

        public readonly bool CanChangeAxis(TransformAxis axis)
        {
            return Handle is not null && Handle.AvailableAxes.HasFlag(axis);
        }

        /// <summary>
        /// Handles and entities compare by reference, reasons by string value.
        /// </summary>
        public readonly bool Equals(UIEntityTransform other)
        {
            if (Type != other.Type)
            {
                return false; // type is not the same
            }
            
            if (Handle != other.Handle)
            {
                return false; // transform handles are different (doesn't have to go down to subhandle level, just refresh if we're not sure)
            }

            if (Entity != other.Entity)
            {
                return false; // different entity
            }

            if (AvailableAxes != other.AvailableAxes)
            {
                return false; // different available axis
            }

            if (IsUnavailableReason != other.IsUnavailableReason)
            {
                return false; // different unavailable message
            }

            return true; // equal
        }

        public override readonly bool Equals(object obj)
        {
            if (obj is UIEntityTransform other)
            {
                return Equals(other);
            }

            return base.Equals(obj);
        }

        public override readonly int GetHashCode()
        {
            // Equal values share the same Handle, or both have none with the same Entity and Type,
            // so the hash agrees with Equals.
            if (Handle is null)
            {
                // we can't get the handle in full, so just use type and entity
                return (Entity, Type).GetHashCode();
            }

            return Handle.GetHashCode();
        }
        #endregion
    }
}
