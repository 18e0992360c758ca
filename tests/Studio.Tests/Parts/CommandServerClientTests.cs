using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Entities.Abstractions.Helper;
using Jalvorix.CommandServerClient;
using Newtonsoft.Json.Linq;
using Stubs.CommandServer;
using Xunit;

namespace Studio.Tests.Parts
{
    public class CommandServerClientTests
    {
        [Fact]
        public async Task A_command_gets_its_typed_reply_and_an_unknown_one_fails()
        {
            using var server = new CommandServerStandIn();
            using var client = new CommandServerClient(Logger.GetLogger(), server.EndPoint);

            var reply = await client.SendCommand<Dictionary<string, int>>(
                new Command("Echo", new[] { new Command.CommandArgument("Port", 14053) }), CancellationToken.None);
            Assert.Equal("OK", reply.Status);
            // Echo returns its arguments as Data keyed by argument name, so 14053 comes back under
            // "Port" as an int.
            Assert.Equal(14053, reply.Data["Port"]);

            var error = await Assert.ThrowsAsync<ResponseException>(() => client.SendCommand(new Command("Explode")));
            // An unknown command surfaces as a ResponseException carrying the code UnknownCommand.
            Assert.Equal("UnknownCommand", error.Error.Code);
        }

        [Fact]
        public async Task A_reply_larger_than_the_read_buffer_arrives_whole()
        {
            using var server = new CommandServerStandIn();
            using var client = new CommandServerClient(Logger.GetLogger(), server.EndPoint);
            // Only a reply equal to the whole 40000-character text passes, so a reply cut short
            // anywhere fails.
            var text = new string('x', 40000);

            var reply = await client.SendCommand<Dictionary<string, string>>(
                new Command("Echo", new[] { new Command.CommandArgument("Text", text) }), CancellationToken.None);
            Assert.Equal(text, reply.Data["Text"]);
        }

        [Fact]
        public async Task Subscribers_get_the_events_of_their_topics_and_devices_until_they_dispose()
        {
            using var server = new CommandServerStandIn();
            using var client = new CommandServerClient(Logger.GetLogger(), server.EndPoint);
            var topicEvent = new TaskCompletionSource<JObject>();
            var deviceEvents = new Dictionary<long, List<JObject>> { [42] = new List<JObject>(), [43] = new List<JObject>() };
            var bothDevices = new TaskCompletionSource();
            // Task completion sources let the test wait for callbacks without polling, and the
            // counter catches extra topic events.
            var topicEvents = 0;

            // Subscribe returns a handle whose Dispose ends the subscription.
            var battery = await client.Subscribe<JObject>("Suit", new[] { "Battery" }, e => { topicEvents++; topicEvent.TrySetResult(e); return Task.CompletedTask; });
            foreach (var id in deviceEvents.Keys)
                await client.DeviceSubscribe<JObject>(id, "Glove", new[] { "Fingers" }, e =>
                {
                    // The lock guards the lists that the callbacks and the asserts share; the wait
                    // ends once device 43 has received an event.
                    lock (deviceEvents) { deviceEvents[id].Add(e); if (deviceEvents[43].Count > 0) bothDevices.TrySetResult(); }
                    return Task.CompletedTask;
                });
            await client.SendCommand(Publish("Suit", "Battery", new JObject { ["Level"] = 80 }));
            // The wait is capped at 10 s; the event arrives with its payload under EventData.
            Assert.Equal(80, (int)(await topicEvent.Task.WaitAsync(TimeSpan.FromSeconds(10)))["EventData"]["Level"]);

            // Once disposed, the topic's events are dropped; the device events after it show they were read.
            battery.Dispose();
            await client.SendCommand(Publish("Suit", "Battery", new JObject { ["Level"] = 70 }));
            await client.SendCommand(Publish("Glove", "Fingers", new JObject { ["DeviceId"] = 42, ["Curl"] = 30 }));
            await client.SendCommand(Publish("Glove", "Fingers", new JObject { ["DeviceId"] = 43, ["Curl"] = 80 }));
            await bothDevices.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // Only the first event counted, so the publish with level 70 after dispose never
            // reached the handler.
            Assert.Equal(1, topicEvents);
            // Each device subscription received only its own device's event: "42:30" for device 42
            // and "43:80" for device 43.
            Assert.Equal(new[] { "42:30" }, deviceEvents[42].ConvertAll(e => $"{e["EventData"]["DeviceId"]}:{e["EventData"]["Curl"]}"));
            Assert.Equal(new[] { "43:80" }, deviceEvents[43].ConvertAll(e => $"{e["EventData"]["DeviceId"]}:{e["EventData"]["Curl"]}"));
        }

        private static Command Publish(string publisher, string topic, JObject data) => new Command("Publish", new[]
        {
            new Command.CommandArgument("Publisher", publisher),
            new Command.CommandArgument("Topic", topic),
            new Command.CommandArgument("EventData", data),
        });
    }
}
