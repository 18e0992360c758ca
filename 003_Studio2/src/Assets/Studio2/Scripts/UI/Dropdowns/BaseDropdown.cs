/*
 * Interface for anything that raises a typed event when one of its elements is selected.
 */
using System;
using StudioRuntimes;

namespace Assets.Studio2.Scripts.UI.Dropdowns
{
    interface ISelectable<T>
    {
        event EventHandler<T> onElementSelected;
    }
}
