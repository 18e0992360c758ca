using System;
using Entities.Animation.Constraints;

/// <summary>
/// Event args that carry the state of a locomotion constraint
/// </summary>
public class LocomotionFilterArgs : EventArgs
{
    /// <summary>
    /// Guid of the locomotion constraint 
    /// </summary>
    public Guid Guid;

    /// <summary>
    /// Whether the constraint is active.
    /// </summary>
    public bool State;

    /// <summary>
    /// Empty constructor, should not be used.
    /// </summary>
    public LocomotionFilterArgs()
    {
        // Guid.Empty and false mark args that carry no constraint.
        Guid = Guid.Empty;
        State = false;
    }

    /// <summary>
    /// Constructor sets the Guid and State to whatever provided.
    /// </summary>
    /// <param name="guid"></param>
    /// <param name="state"></param>
    public LocomotionFilterArgs(Guid guid, bool state)
    {
        Guid = guid;
        State = state;
    }

    /// <summary>
    /// Constructor to make it easier to consume this EventArgs, pass the Locomotion Constraint, and get it's Guid (acquired from its parent class BaseConstraint) and
    /// the State is obtained
    /// </summary>
    /// <param name="locomotionConstraint"></param>
    public LocomotionFilterArgs(LocomotionConstraint locomotionConstraint)
    {
        // The state is copied at construction, so later changes to the constraint are not
        // reflected.
        Guid = locomotionConstraint.guid;
        State = locomotionConstraint.isConstraintActive;
    }

    /// <summary>
    /// Constructor to make it easier to consume this EventArgs, pass the Locomotion Constraint, and get it's Guid (acquired from its parent class BaseConstraint) and
    /// the State is obtained
    /// </summary>
    /// <param name="locomotionConstraint"></param>
    public LocomotionFilterArgs(LocomotionLegacyConstraint locomotionConstraint)
    {
        // Same as the LocomotionConstraint overload, for the legacy constraint type.
        Guid = locomotionConstraint.guid;
        State = locomotionConstraint.isConstraintActive;
    }

    /// <summary>
    /// Constructor to make it easier to consume this EventArgs, pass the Foot Kinematic Constraint, and get it's Guid (acquired from its parent class BaseConstraint) and
    /// the State is obtained
    /// </summary>
    /// <param name="locomotionConstraint"></param>
    public LocomotionFilterArgs(FootKinematicConstraint locomotionConstraint)
    {
        // Foot kinematic constraints share this args type, so handlers cannot tell the constraint
        // kind from the args alone.
        Guid = locomotionConstraint.guid;
        State = locomotionConstraint.isConstraintActive;
    }
}
