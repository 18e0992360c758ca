using System;
using System.Threading.Tasks;
using GarmeDorUtil.Extensions;

namespace StudioRuntimes.Managers
{
    /// <summary>Service incidents and maintenance announced by the backend.</summary>
    public interface IIncidentManager
    {
        /// <summary>
        /// The argument is the status event at the time of the change.
        /// </summary>
        event EventHandler<IStatusEvent> onActiveStatusEventUpdated;
        IStatusEvent ActiveStatusEvent { get; }
        Task Initialize();
    }
}
