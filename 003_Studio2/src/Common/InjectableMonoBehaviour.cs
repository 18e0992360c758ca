/*
 * Resolves this component's dependencies through DependencySolver when Unity calls Awake.
 */
using Studio2.Scripts.DependencyInjection;

public class InjectableMonoBehaviour : SerializedSealedMonoBehaviour
{
    protected override void Awake()
    {
        DependencySolver.Solve(this);
    }
}
