/*
 * Reads keyed settings with fallback defaults and clears all loaded settings.
 */
namespace Jalvorix.Configuration
{
    public interface ISettings
    {
        TValue GetValue<TValue>(string key, TValue defaultValue = default(TValue));

        void Clear();
    }
}
