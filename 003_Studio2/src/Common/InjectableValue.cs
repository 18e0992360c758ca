using System.Reflection;
using Studio2.Scripts.DependencyInjection;

/// <summary>
/// Field that is injectable upon read.
/// </summary>
/// <typeparam name="T">Type of the field.</typeparam>
/// <typeparam name="K">Type of the key used for injection.</typeparam>
public class InjectableValue<T,K>
{
    /// <summary>
    /// This is the injected value.
    /// </summary>
    protected readonly T value;

    private readonly K key;
    
    public InjectableValue(K key)
    {
        this.key = key;
        this.value = default;
    }
    
    /// <summary>
    /// Accessor to the <see cref="value"/>. On first access this field will be auto injected.
    /// </summary>
    public T Value
    {
        get
        {
            // Injection is tried again on every read for as long as value stays null.
            if (value == null)
            {
                // The field is looked up by name, so renaming value breaks injection; being
                // protected, it is still found from a subclass type.
                var @field = GetType().GetField(nameof(value), BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                DependencySolver.Solve(this, @field, key);
            }

            return value;
        }
    }
}
