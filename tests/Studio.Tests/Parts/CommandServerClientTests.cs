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
            Assert.Equal(14053, reply.Data["Port"]);

            var error = await Assert.ThrowsAsync<ResponseException>(() => client.SendCommand(new Command("Explode")));
            Assert.Equal("UnknownCommand", error.Error.Code);
        }

        [Fact]
        public async Task Subscribers_get_the_events_of_their_topics_and_devices_until_they_dispose()
        {
            using var server = new CommandServerStandIn();
            using var client = new CommandServerClient(Logger.GetLogger(), server.EndPoint);
            var topicEvent = new TaskCompletionSource<JObject>();
            var deviceEvent = new TaskCompletionSource<JObject>();
            var topicEvents = 0;

            var battery = await client.Subscribe<JObject>("Suit", new[] { "Battery" }, e => { topicEvents++; topicEvent.TrySetResult(e); return Task.CompletedTask; });
            await client.DeviceSubscribe<JObject>(7, "Glove", new[] { "Pose" }, e => { deviceEvent.TrySetResult(e); return Task.CompletedTask; });
            await client.SendCommand(Publish("Suit", "Battery", new JObject { ["Level"] = 80 }));
            Assert.Equal(80, (int)(await topicEvent.Task.WaitAsync(TimeSpan.FromSeconds(10)))["EventData"]["Level"]);

            // Once disposed, the topic's events are dropped; the device event after it shows they were read.
            battery.Dispose();
            await client.SendCommand(Publish("Suit", "Battery", new JObject { ["Level"] = 70 }));
            await client.SendCommand(Publish("Glove", "Pose", new JObject()));
            Assert.Equal("7", (string)(await deviceEvent.Task.WaitAsync(TimeSpan.FromSeconds(10)))["EventData"]["DeviceId"]);
            Assert.Equal(1, topicEvents);
        }

        private static Command Publish(string publisher, string topic, JObject data) => new Command("Publish", new[]
        {
            new Command.CommandArgument("Publisher", publisher),
            new Command.CommandArgument("Topic", topic),
            new Command.CommandArgument("EventData", data),
        });
    }
}
