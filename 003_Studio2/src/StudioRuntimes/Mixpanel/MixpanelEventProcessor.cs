using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarmeDor.models.inputs;
using Newtonsoft.Json;

namespace StudioRuntimes.Mixpanel
{
    /// <summary>Keeps each analytics event in the folder's event file (one JSON line each) until it is posted.</summary>
    public class MixpanelEventProcessor : IMixpanelEventPublisher
    {
        private readonly string _filePath;
        private readonly object _lock = new object();

        /// <summary>Whether the stored events are still posted at an interval (until the program starts quitting).</summary>
        public bool listening { get; private set; } = true;

        public MixpanelEventProcessor(string folder)
        {
            Directory.CreateDirectory(folder);
            _filePath = Path.Combine(folder, "events.jsonl");
        }

        public Task SendMixPanelEvent(RmpMixpanelInput input)
        {
            lock (_lock)
                File.AppendAllLines(_filePath, new[] { JsonConvert.SerializeObject(input) });
            return Task.CompletedTask;
        }

        /// <summary>Ends the posting at an interval (the program is quitting): events are still stored, for the quit sequence to post.</summary>
        public void StopListeningForNewMixpanelEvents() => listening = false;

        public List<RmpMixpanelInput> ReadStored()
        {
            lock (_lock)
                return File.Exists(_filePath)
                    ? File.ReadAllLines(_filePath).Where(l => l.Length > 0).Select(JsonConvert.DeserializeObject<RmpMixpanelInput>).ToList()
                    : new List<RmpMixpanelInput>();
        }

        /// <summary>Drops the first count stored events (those just posted), keeping any stored since.</summary>
        public void RemoveStored(int count)
        {
            lock (_lock)
            {
                if (File.Exists(_filePath))
                    File.WriteAllLines(_filePath, File.ReadAllLines(_filePath).Where(l => l.Length > 0).Skip(count));
            }
        }
    }
}
