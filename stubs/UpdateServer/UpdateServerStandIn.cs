// Stand-in for the Studio update server StudioUpdater asks: one HttpListener on loopback.
//   GET /<platform>/<environment>/versions.json   the releases published for that platform and environment
//                                                 [{version, update_type, title, description, release_notes_url,
//                                                   image_url, package_url, size}], newest first
//   GET /packages/<platform>/<environment>/<version>.zip   a release's package
// Releases are published by whoever runs it (the example or a test) with Publish.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Stubs.UpdateServer
{
    public sealed class UpdateServerStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, (JObject info, byte[] package)> _releases = new ConcurrentDictionary<string, (JObject, byte[])>();

        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}";

        public UpdateServerStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            Task.Run(Loop);
        }

        /// <summary>Publishes a release: its package is served and it is listed for the platform and environment.</summary>
        public void Publish(string platform, string environment, Version version, string updateType, string title, string description, byte[] package)
        {
            string key = $"{platform}/{environment}/{version}";
            _releases[key] = (new JObject
            {
                ["version"] = version.ToString(), ["update_type"] = updateType, ["title"] = title, ["description"] = description,
                ["release_notes_url"] = $"{BaseUrl}/notes/{version}", ["image_url"] = null,
                ["package_url"] = $"{BaseUrl}/packages/{key}.zip", ["size"] = package.Length,
            }, package);
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath.Trim('/');
                byte[] body = null;
                if (path.EndsWith("/versions.json"))
                {
                    string prefix = path.Substring(0, path.Length - "/versions.json".Length) + "/";
                    var list = _releases.Where(r => r.Key.StartsWith(prefix)).Select(r => r.Value.info)
                        .OrderByDescending(i => Version.Parse((string)i["version"]));
                    body = Encoding.UTF8.GetBytes(new JArray(list).ToString());
                }
                else if (path.StartsWith("packages/") && path.EndsWith(".zip") &&
                         _releases.TryGetValue(path.Substring("packages/".Length, path.Length - "packages/".Length - ".zip".Length), out var release))
                    body = release.package;

                context.Response.StatusCode = body == null ? 404 : 200;
                if (body != null)
                {
                    context.Response.ContentLength64 = body.Length;
                    await context.Response.OutputStream.WriteAsync(body);
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
