namespace Entities.Animation.Constraints {
    /// <summary>On an action recorded from a Smartsuit Pro: the body motion came from the suit's sensors.</summary>
    public class SmartsuitProConstraint : BaseConstraint {
    }
}
