using System.Threading.Tasks;
using GarmeDor.models.inputs;

namespace StudioRuntimes.Mixpanel
{
    /// <summary>Where the analytics events of the program go.</summary>
    public interface IMixpanelEventPublisher
    {
        Task SendMixPanelEvent(RmpMixpanelInput input);
    }
}
