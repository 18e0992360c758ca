/*
 * Hook that runs the base start and then passes a default T to StartHook.
 */
namespace Jalvorix.Smartsuit.Studio
{
    public class FloatingPanelHookGeneric<T> : FloatingPanelHook
    {
        protected void Start()
        {
            base.Start();
            StartHook(default(T));
        }

        protected virtual void StartHook(T data) { }
    }
}
