using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using EntityTypes.CommandApiTypes;
using Newtonsoft.Json;
using Serilog;
using StudioRuntimes.Managers;

namespace StudioRuntimes.CommandApi
{
    /// <summary>The Studio Command API: an HTTP server on loopback. A request POST /v1/&lt;key&gt;/&lt;command&gt; with
    /// the command's JSON input raises the active scene's command event: recording/start, recording/stop, calibrate,
    /// tracker, livestream. A wrong key is refused (401), as is a command with no scene open (409).</summary>
    public class StudioCommandApi : IDisposable
    {
        private readonly ILogger _logger;
        private readonly ISceneManager _sceneManager;
        private readonly string _key;
        private readonly HttpListener _listener = new HttpListener();

        public int port { get; }

        public StudioCommandApi(ILogger logger, ISceneManager sceneManager, string key, int port)
        {
            _logger = logger.ForContext<StudioCommandApi>();
            _sceneManager = sceneManager;
            _key = key;
            this.port = port;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            // If the prefix cannot be registered, Start throws and the constructor fails before
            // the loop runs.
            _listener.Start();
            // The loop's task is not kept; its end is seen only through the listener.
            Task.Run(Loop);
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Requests are handled one after another, so a slow request delays the next.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // Stop or Close during the wait throws one of these, and the loop ends
                    // quietly.
                    return;
                }
                try
                {
                    (int status, string code) = Handle(context.Request);
                    // Handle raises the scene event before this, so the response is sent after the
                    // command's handlers return.
                    Respond(context.Response, status, code);
                }
                catch (JsonException e)
                {
                    // Malformed input JSON from Read gives 400 with the parser's message appended
                    // to the code.
                    Respond(context.Response, 400, "INVALID_INPUT: " + e.Message);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Command API request failed");
                    Respond(context.Response, 500, "ERROR");
                }
            }
        }

        private (int, string) Handle(HttpListenerRequest request)
        {
            // Splitting into at most 3 parts keeps two-level commands whole:
            // "/v1/abc/recording/start" gives "v1", "abc" and "recording/start"; Trim removes
            // leading and trailing slashes.
            string[] parts = request.Url.AbsolutePath.Trim('/').Split('/', 3);
            if (parts.Length < 3 || parts[0] != "v1")
                return (404, "UNKNOWN_COMMAND");
            // The key is checked before the method, so a GET with a wrong key gets 401 and with
            // the right key 405.
            if (parts[1] != _key)
                return (401, "INVALID_API_KEY");
            if (request.HttpMethod != "POST")
                return (405, "USE_POST");
            // Also refuses when the active scene is null.
            if (_sceneManager.GetActiveStudioScene() is not StudioScene scene)
                return (409, "NO_SCENE_OPEN");

            string body;
            // The body is read only once every check has passed.
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            switch (parts[2])
            {
                case "recording/start":
                    scene.RaiseStartRecordingCommand(Read<CommandAPIRecordingInput>(body));
                    return (200, "OK");
                case "recording/stop":
                    scene.RaiseStopRecordingCommand(Read<CommandAPIRecordingInput>(body));
                    return (200, "OK");
                case "calibrate":
                    scene.RaiseCalibrateCommand(Read<CommandAPICalibrationInput>(body));
                    return (200, "OK");
                case "tracker":
                    scene.RaiseTrackerCommand(Read<CommandAPITrackerInput>(body));
                    return (200, "OK");
                case "livestream":
                    scene.RaiseLiveStreamCommand(Read<CommandAPILiveStreamInput>(body));
                    return (200, "OK");
                // An unknown command is refused only after its body has been read.
                default:
                    return (404, "UNKNOWN_COMMAND");
            }
        }

        /// <summary>
        /// An empty or whitespace body, or the JSON literal null, gives a default input object.
        /// </summary>
        private static T Read<T>(string body) where T : new() =>
            string.IsNullOrWhiteSpace(body) ? new T() : JsonConvert.DeserializeObject<T>(body) ?? new T();

        private static void Respond(HttpListenerResponse response, int status, string code)
        {
            // The code is wrapped as {"response_code":"OK"} and the like.
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { response_code = code }));
            try
            {
                response.StatusCode = status;
                response.ContentType = "application/json";
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
            {
                // When the client has gone, the response is aborted instead of closed.
                response.Abort();
            }
        }

        public void Dispose()
        {
            // Stop ends the wait in Loop; Close then releases the listener.
            _listener.Stop();
            _listener.Close();
        }
    }
}
