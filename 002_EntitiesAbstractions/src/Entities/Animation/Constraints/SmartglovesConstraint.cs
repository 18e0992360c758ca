namespace Entities.Animation.Constraints {
    /// <summary>On an action recorded with Smartgloves paired to the actor: the hands' motion came from the gloves.</summary>
    public class SmartglovesConstraint : BaseConstraint {
    }
}
