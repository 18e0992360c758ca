namespace Entities.Animation.Constraints {
    /// <summary>On the Coil Pro's live action: Coil Pro pose stabilisation, the gloves assigned to the Coil Pro taking
    /// their hand positions from its signal. Its active state is the filter's on/off.</summary>
    public class SmartglovesCoilProConstraint : BaseConstraint {
    }
}
