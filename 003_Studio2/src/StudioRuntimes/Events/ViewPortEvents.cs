/*
 * Static event hub that broadcasts camera navigation operations on the viewport to any subscriber,
 * with a null sender.
 */
using System;
using Studio2.Scripts.Views.Entities3DView;

namespace Studio2.Scripts.Events;

public static class ViewPortEvents
{
    public static event EventHandler<CameraNavigationOperationType> OnViewPortChanged;
    
    /// <summary>
    /// The null-conditional invoke makes firing with no subscribers a no-op. Handlers on a static
    /// event stay attached until they unsubscribe.
    /// </summary>
    public static void FireOnViewPortChangedEvent(CameraNavigationOperationType mouseOperationType) => OnViewPortChanged?.Invoke(null, mouseOperationType);
}
