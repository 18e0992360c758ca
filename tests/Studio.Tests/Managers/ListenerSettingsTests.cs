using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Example;
using Xunit;

namespace Studio.Tests.Managers
{
    [Collection("Unity")]
    public class ListenerSettingsTests
    {
        static int FreePort(bool udp = false)
        {
            using var socket = new Socket(AddressFamily.InterNetwork, udp ? SocketType.Dgram : SocketType.Stream, udp ? ProtocolType.Udp : ProtocolType.Tcp);
            socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)socket.LocalEndPoint).Port;
        }

        [Fact]
        public void Changing_the_command_api_port_or_adding_a_golem_port_in_the_settings_restarts_those_listeners()
        {
            typeof(Studio2Environment).GetField("s_lazyEnvironment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, new Lazy<global::GarmeDor.models.auth.AuthEnvironment>(() => global::GarmeDor.models.auth.AuthEnvironment.PRODUCTION));
            string runFolder = Directory.CreateTempSubdirectory("studio-listeners-").FullName;
            using (StudioBoot boot = StudioBoot.Start(runFolder))
            {
                Assert.True(boot.RunUntil(() => boot.Splash?.ProgressLines.Contains("INITIALIZATION COMPLETE") == true, TimeSpan.FromSeconds(60)));
                var settings = StudioRuntimeUnity.studioSettingsOptions;
                int oldPort = settings.commandApiPort.Value, newPort = FreePort(), golemPort = FreePort(udp: true);

                settings.commandApiPort.Value = newPort;
                settings.sonyGolemListenPorts.Add(golemPort);

                using var http = new HttpClient();
                var answer = http.PostAsync($"http://127.0.0.1:{newPort}/v1/wrong-key/recording/start", new StringContent("{}")).Result;
                Assert.Equal(HttpStatusCode.Unauthorized, answer.StatusCode);
                Assert.ThrowsAny<Exception>(() => http.PostAsync($"http://127.0.0.1:{oldPort}/v1/wrong-key/recording/start", new StringContent("{}")).Result);
                Assert.Throws<SocketException>(() => new UdpClient(new IPEndPoint(IPAddress.Loopback, golemPort)));
            }
            typeof(AsyncThread).GetField("s_mainThreadId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, -1); // as before the boot
            Directory.Delete(runFolder, true);
        }
    }
}
