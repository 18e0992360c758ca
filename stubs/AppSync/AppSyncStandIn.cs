// Stand-in for the cloud backend the GarmeDor clients talk to (AWS AppSync GraphQL with its realtime events, the
// CDN and file storage, the sign-in web page and Cognito's /oauth2/revoke). One HttpListener on loopback:
//   POST /graphql        {query, variables} -> {data:{<field>:...}} or {errors:[...]}; the root field is read from the
//                        query text, the inputs from variables. Needs a token issued by Stubs.Cognito.UserPoolStore
//                        (Authorization header), except createRequestToken.
//   GET  /realtime       a WebSocket: {type:"start",id,query,token} -> start_ack | error; {type:"stop",id};
//                        events are pushed as {type:"data",id,payload:{data:{<field>:...}}} after matching mutations.
//   PUT/GET /files/<key> the file store behind upload/download URLs, thumbnails, avatars and textures (the CDN).
//   GET  /login?request_id&email&password  the browser sign-in page: signs in and pushes onTokenChange.
//   POST /oauth2/revoke  drops a refresh token.
// Data lives in memory, keyed by team, project, scene and asset: mutations store and echo their input, lists filter
// it, deletes mark it deleted. Licences are the free plan, trials are refused, checkout takes no payment.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs.Cognito;

namespace Stubs.AppSync
{
    public sealed class AppSyncStandIn : IDisposable
    {
        /// <summary>The team whose scenes listSampleScenes gives.</summary>
        public const string SAMPLE_TEAM_ID = "sample_team";
        public const int FREE_PLAN_DEVICE_LIMIT = 1;

        /// <summary>
        /// Only the first root field is read from the query text by this pattern (an alias is taken
        /// as the field name), unlike AppSync, which parses the whole GraphQL document and can
        /// resolve several root fields in one request.
        /// </summary>
        private static readonly Regex s_operation = new Regex(@"^\s*(query|mutation|subscription)?\s*\w*\s*(\([^)]*\))?\s*\{\s*(\w+)\s*(\(([^)]*)\))?");
        private static readonly Regex s_inlineArg = new Regex("(\\w+)\\s*:\\s*\"([^\"]*)\"");
        private static readonly string[] s_tables = { "projects", "scenes", "assets", "groups", "textures", "presets", "lastSeen", "teams", "devices", "carts", "requestTokens" };

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly Dictionary<string, Dictionary<string, JObject>> _tables = s_tables.ToDictionary(t => t, t => new Dictionary<string, JObject>());
        private readonly List<JObject> _changes = new List<JObject>();
        private readonly Dictionary<string, string> _avatars = new Dictionary<string, string>();
        private readonly ConcurrentDictionary<string, byte[]> _files = new ConcurrentDictionary<string, byte[]>();
        private readonly List<Subscriber> _subscribers = new List<Subscriber>();
        private long _lastServerTs;

        /// <summary>Content the server is set up with (empty unless whoever runs it fills them).</summary>
        public JArray PromoTiles { get; } = new JArray();
        public JArray Incidents { get; } = new JArray();
        public JArray Maintenances { get; } = new JArray();
        public JArray Organizations { get; } = new JArray();
        public JArray MotionAssets { get; } = new JArray();
        public ConcurrentDictionary<string, string> TeamAvatars { get; } = new ConcurrentDictionary<string, string>();
        /// <summary>Entitlements a test gives a team (by team id), with the licence's expires_at when they hold one; other teams have the free plan's.</summary>
        public ConcurrentDictionary<string, JObject> TeamEntitlements { get; } = new ConcurrentDictionary<string, JObject>();
        readonly JArray _trackedEvents = new JArray();
        /// <summary>A copy of the analytics events received (trackEvents, trackInMixpanel).</summary>
        public JArray TrackedEvents { get { lock (_trackedEvents) return new JArray(_trackedEvents); } }

        /// <summary>The request id of the last browser sign-in started (what the browser page would be opened with).</summary>
        public string LastRequestId { get; private set; }

        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}";

        /// <summary>Settings that point the LocalHost environment at this server (for SettingsManager.AddJson).</summary>
        public string SettingsJson => new JObject
        {
            ["LocalHost"] = new JObject
            {
                ["WebUrl"] = BaseUrl + "/login",
                ["TeamApiUrl"] = BaseUrl + "/graphql",
                ["TeamApiRealtimeUrl"] = $"ws://127.0.0.1:{Port}/realtime",
                ["TeamCdnUrl"] = BaseUrl + "/files",
                ["CognitoUrl"] = BaseUrl
            }
        }.ToString();

        public AppSyncStandIn(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _ = AcceptLoop();
        }

        public void Dispose()
        {
            _listener.Close();
            lock (_subscribers)
            {
                foreach (var s in _subscribers) s.Socket.Abort();
                _subscribers.Clear();
            }
        }

        private async Task AcceptLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        private async Task Handle(HttpListenerContext ctx)
        {
            var request = ctx.Request;
            var path = request.Url.AbsolutePath;
            try
            {
                if (path == "/realtime" && request.IsWebSocketRequest)
                {
                    await Realtime(ctx);
                    return;
                }
                if (path == "/graphql" && request.HttpMethod == "POST")
                    await GraphQL(ctx);
                else if (path.StartsWith("/files/"))
                    await Files(ctx, Uri.UnescapeDataString(path.Substring("/files/".Length)));
                else if (path == "/login")
                    Login(ctx);
                else if (path == "/oauth2/revoke" && request.HttpMethod == "POST")
                {
                    var form = System.Web.HttpUtility.ParseQueryString(await new StreamReader(request.InputStream).ReadToEndAsync());
                    // Only the token field is read here; client_id and client authorization are
                    // ignored, whereas Cognito's revoke endpoint requires client_id and refuses
                    // tokens issued to another client.
                    UserPoolStore.RevokeRefreshToken(form["token"]);
                    Answer(ctx, 200, "");
                }
                else
                    Answer(ctx, 404, "Not found");
            }
            catch (Exception e)
            {
                try { Answer(ctx, 500, e.Message); } catch (Exception) { }
            }
        }

        private static void Answer(HttpListenerContext ctx, int status, string text, string contentType = "text/plain")
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.OutputStream.Write(bytes);
            ctx.Response.Close();
        }

        private async Task Files(HttpListenerContext ctx, string key)
        {
            if (ctx.Request.HttpMethod == "PUT")
            {
                using var buffer = new MemoryStream();
                await ctx.Request.InputStream.CopyToAsync(buffer);
                _files[key] = buffer.ToArray();
                // As S3 does for a single PUT, the ETag is the quoted lowercase MD5 hex of the
                // body; unlike signed S3 URLs, these URLs carry no signature or expiry, and none
                // is checked.
                ctx.Response.Headers["ETag"] = "\"" + Convert.ToHexString(MD5.HashData(_files[key])).ToLowerInvariant() + "\"";
                Answer(ctx, 200, "");
            }
            else if (_files.TryGetValue(key, out var bytes))
            {
                ctx.Response.StatusCode = 200;
                ctx.Response.OutputStream.Write(bytes);
                ctx.Response.Close();
            }
            else
                Answer(ctx, 404, "No such file");
        }

        private void Login(HttpListenerContext ctx)
        {
            var q = ctx.Request.QueryString;
            JObject tokens;
            lock (_lock)
            {
                if (q["request_id"] == null || !_tables["requestTokens"].TryGetValue(q["request_id"], out tokens))
                {
                    Answer(ctx, 400, "Unknown request_id");
                    return;
                }
            }
            try
            {
                var (sub, result) = UserPoolStore.SignIn(q["email"], q["password"]);
                lock (_lock)
                {
                    tokens["access_token"] = result.AccessToken;
                    tokens["id_token"] = result.IdToken;
                    tokens["refresh_token"] = result.RefreshToken;
                    tokens["username"] = sub;
                    tokens["email"] = q["email"];
                    tokens["given_name"] = UserPoolStore.Attribute(sub, "given_name");
                    tokens["family_name"] = UserPoolStore.Attribute(sub, "family_name");
                    tokens = (JObject)tokens.DeepClone();
                }
            }
            catch (Exception e)
            {
                Answer(ctx, 401, e.Message);
                return;
            }
            Publish("onTokenChange", tokens);
            Answer(ctx, 200, "Signed in. You can go back to Studio.");
        }

        private async Task GraphQL(HttpListenerContext ctx)
        {
            var body = JObject.Parse(await new StreamReader(ctx.Request.InputStream).ReadToEndAsync());
            var query = (string)body["query"] ?? "";
            var vars = body["variables"] as JObject ?? new JObject();
            var match = s_operation.Match(query);
            var field = match.Success ? match.Groups[3].Value : "";
            var user = UserPoolStore.UserIdForToken(ctx.Request.Headers["Authorization"]);
            if (user == null && field != "createRequestToken")
            {
                Answer(ctx, 401, Errors("UnauthorizedException", "Valid authorization header not provided.").ToString(), "application/json");
                return;
            }
            JObject answer;
            var events = new List<(string, JObject)>();
            try
            {
                lock (_lock)
                {
                    var result = Execute(field, vars, user, events);
                    // The whole stored object is returned whatever the query's selection set asks
                    // for, whereas AppSync returns only the selected fields.
                    answer = new JObject { ["data"] = new JObject { [field] = result?.DeepClone() } };
                }
            }
            catch (GraphQLError e)
            {
                answer = Errors(e.Type, e.Message);
                answer["data"] = new JObject { [field] = null };
            }
            Answer(ctx, 200, answer.ToString(Formatting.None), "application/json");
            foreach (var (name, obj) in events) Publish(name, obj);
        }

        private static JObject Errors(string type, string message) =>
            new JObject { ["errors"] = new JArray(new JObject { ["errorType"] = type, ["message"] = message }) };

        private sealed class GraphQLError : Exception
        {
            public readonly string Type;
            public GraphQLError(string message, string type = "BadRequest") : base(message) => Type = type;
        }

        // ---- operations ----

        private JToken Execute(string field, JObject vars, string user, List<(string, JObject)> events)
        {
            var input = vars["input"] as JObject ?? vars;
            string V(string key) => S(input, key);
            switch (field)
            {
                case "listProjects":
                    return Arr(Live("projects").Where(p => S(p, "team_id") == V("team_id")).Select(p =>
                    {
                        var c = (JObject)p.DeepClone();
                        c["scenes"] = Arr(Live("scenes").Where(s => S(s, "project_id") == S(p, "project_id")));
                        return c;
                    }));
                case "listScenes": return Arr(Live("scenes").Where(s => S(s, "team_id") == V("team_id") && S(s, "project_id") == V("project_id")));
                case "listSampleScenes": return Arr(Live("scenes").Where(s => S(s, "team_id") == SAMPLE_TEAM_ID));
                case "listAssets": return Arr(Live("assets").Where(a => S(a, "project_id") == V("project_id") && S(a, "scene_id") == V("scene_id")));
                case "listTeamAssets": return Arr(Live("assets").Where(a => S(a, "team_id") == V("team_id") && S(a, "scene_id") == null));
                case "listAssetGroups": return Arr(Live("groups").Where(g => S(g, "project_id") == V("project_id") && S(g, "scene_id") == V("scene_id")).Select(WithAssets));
                case "getAssetUrl":
                {
                    var key = $"assets/{V("team_id")}/{V("asset_id")}";
                    if ((bool?)input["upload"] != true && !_files.ContainsKey(key)) throw new GraphQLError("The asset has no file");
                    return FileUrl(key);
                }
                case "getAssetUrlV2":
                {
                    var temp = Guid.NewGuid().ToString();
                    // Each part gets its own plain key and there is no completion call, unlike an
                    // S3 multipart upload, whose part URLs carry the upload id and part number and
                    // whose parts are joined only on CompleteMultipartUpload; CreateAsset here
                    // joins the parts itself.
                    var parts = (int?)input["multipart"]?["part_count"] ?? 0;
                    return new JObject
                    {
                        ["temp_id"] = temp, ["temp_asset_url"] = FileUrl("temp/" + temp), ["multipart_key"] = "temp/" + temp,
                        ["multipart_upload_id"] = parts > 0 ? Guid.NewGuid().ToString() : null,
                        ["multipart_urls"] = parts > 0 ? new JArray(Enumerable.Range(1, parts).Select(i => FileUrl($"temp/{temp}.part{i}"))) : null
                    };
                }
                case "listPromoTiles": return PromoTiles;
                case "getUserAvatar": return Avatar(user);
                case "getTeamAvatars":
                    return Arr(Rows("lastSeen").Where(l => S(l, "team_id") == V("team_id")).Select(l => S(l, "user_id"))
                        .Concat(Rows("projects").Where(p => S(p, "team_id") == V("team_id")).Select(p => S(p, "created_by")))
                        .Distinct().Where(_avatars.ContainsKey).Select(Avatar));
                case "getTeamAvatar":
                    return TeamAvatars.TryGetValue(V("team_id"), out var teamAvatar) ? new JObject { ["team_id"] = V("team_id"), ["image_url"] = teamAvatar } : null;
                case "listTeamUsersLastSeen": return Arr(Rows("lastSeen").Where(l => S(l, "team_id") == V("team_id")));
                case "getTeamAssetsCount": return new JObject { ["team_id"] = V("team_id"), ["asset_count"] = Live("assets").Count(a => S(a, "team_id") == V("team_id")) };
                case "listTeamPresets":
                    return Arr(Live("presets").Where(p => S(p, "team_id") == V("team_id") && (V("preset_type") == null || S(p, "preset_type") == V("preset_type"))));
                case "listSceneTextures": return Arr(Live("textures").Where(t => S(t, "team_id") == V("team_id") && S(t, "scene_id") == V("scene_id")));
                case "listTeamTextures": return Arr(Live("textures").Where(t => S(t, "team_id") == V("team_id")));
                case "getTextureUploadUrls":
                    return new JArray((input["texture_ids"] ?? new JArray()).Select(t => new JObject { ["texture_id"] = t, ["url"] = FileUrl($"texture/{V("asset_id")}/{t}") }));
                case "getSignedUploadUrlAssetChanges": return FileUrl($"changes/{V("scene_id")}/{V("asset_id")}/{V("change_id") ?? Guid.NewGuid().ToString()}");
                case "loadSceneAssetChanges": return Changes(input);

                case "createProject": return Event(events, "onProjectEvent", Create("projects", "project_id", input, user));
                case "updateProject": return Event(events, "onProjectEvent", Update("projects", "project_id", input));
                case "deleteProject": return Event(events, "onProjectEvent", Delete("projects", "project_id", V("project_id")));
                case "createScene": return Event(events, "onSceneEvent", Create("scenes", "scene_id", input, user));
                case "updateScene": return Event(events, "onSceneEvent", Update("scenes", "scene_id", input));
                case "deleteScene": return Event(events, "onSceneEvent", Delete("scenes", "scene_id", V("scene_id")));
                case "copyScene":
                    return Event(events, "onSceneEvent", CopyScene(Get("scenes", "scene_id", V("scene_id")), V("target_team_id"), V("target_project_id"),
                        V("target_scene_name"), V("target_scene_created_by") ?? user, input));
                case "createAsset":
                case "createAssetV2":
                case "createTeamAsset": return AssetEvent(events, CreateAsset(input, user));
                case "updateAsset":
                case "updateTeamAsset":
                {
                    var asset = Update("assets", "asset_id", input);
                    asset["server_sync_ts"] = Now();
                    return AssetEvent(events, asset);
                }
                case "deleteAsset":
                case "deleteTeamAsset": return AssetEvent(events, Delete("assets", "asset_id", V("asset_id")));
                case "createAssetGroup":
                case "createAssetGroupV2":
                {
                    var group = (JObject)input.DeepClone();
                    var ids = (input["asset_ids"] as JArray ?? new JArray()).Select(i => (string)i).ToList();
                    foreach (JObject asset in input["assets"] as JArray ?? new JArray())
                    {
                        foreach (var k in new[] { "team_id", "project_id", "scene_id" }) if (S(asset, k) == null) asset[k] = input[k];
                        ids.Add(S(AssetEvent(events, CreateAsset(asset, user)), "asset_id"));
                    }
                    group.Remove("assets");
                    group["asset_ids"] = new JArray(ids.Distinct());
                    return WithAssets(Create("groups", "group_id", group, user));
                }
                case "updateAssetGroup":
                {
                    var changes = (JObject)input.DeepClone();
                    changes.Remove("assets");
                    return WithAssets(Update("groups", "group_id", changes));
                }
                case "deleteAssetGroup": return WithAssets(Delete("groups", "group_id", V("group_id")));
                case "createTextureV2": return Create("textures", "texture_id", input, user);
                case "updateTexture": return Update("textures", "texture_id", input);
                case "deleteTexture": return Delete("textures", "texture_id", V("texture_id"));
                case "createTeamPreset":
                {
                    var preset = Create("presets", "preset_id", input, user);
                    if (S(preset, "user_id") == null) preset["user_id"] = user;
                    return preset;
                }
                case "updateTeamPreset": return Update("presets", "preset_id", input);
                case "deleteTeamPreset":
                    if (S(Get("presets", "preset_id", V("preset_id")), "team_id") != V("team_id")) throw new GraphQLError("The preset is not the team's");
                    return Delete("presets", "preset_id", V("preset_id"));
                case "uploadUserAvatar":
                    _files["avatars/" + user] = Convert.FromBase64String(V("base64_string"));
                    _avatars[user] = FileUrl("avatars/" + user);
                    return Avatar(user);
                case "uploadSceneOrProjectThumbnail": return Thumbnail(input);
                case "syncSceneAssetChanges":
                    foreach (var change in input["change_list"] ?? new JArray())
                    {
                        _changes.Add(new JObject
                        {
                            ["scene_id"] = V("scene_id"), ["asset_id"] = V("asset_id"), ["id"] = change["id"], ["index"] = change["index"],
                            ["client_ts"] = change["client_ts"], ["server_ts"] = NextServerTs(), ["created_by"] = user,
                            ["property_path"] = change["property_path"], ["property_data"] = change["property_data"]
                        });
                    }
                    var synced = Changes(input);
                    synced["changes_s3_url"] = input["changes_s3_url"];
                    return synced;
                case "copySampleAssetsToNewScene":
                {
                    var sample = Get("scenes", "scene_id", V("scene_id"));
                    var project = V("project_id") != null ? Get("projects", "project_id", V("project_id"))
                        : Live("projects").FirstOrDefault(p => S(p, "team_id") == V("team_id") && S(p, "name") == "My sample scenes")
                          ?? Event(events, "onProjectEvent", Create("projects", "project_id", new JObject { ["team_id"] = V("team_id"), ["name"] = "My sample scenes" }, user));
                    var scene = Event(events, "onSceneEvent", CopyScene(sample, V("team_id"), S(project, "project_id"), null, user, sample));
                    return new JObject { ["destination_project"] = project, ["destination_scene"] = scene, ["sample_scene_to_copy"] = sample };
                }
                case "createTeamUsersLastSeen":
                {
                    var seen = new JObject { ["team_id"] = V("team_id"), ["user_id"] = V("user_id") ?? user, ["last_seen"] = Now() };
                    return _tables["lastSeen"][$"{seen["team_id"]}|{seen["user_id"]}"] = seen;
                }
                case "deleteTeamUsersLastSeen":
                {
                    var key = $"{V("team_id")}|{V("user_id") ?? user}";
                    var seen = Get("lastSeen", "key", key);
                    _tables["lastSeen"].Remove(key);
                    return seen;
                }
                case "createRequestToken":
                {
                    var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    var token = new JObject { ["request_id"] = Guid.NewGuid().ToString(), ["client_id"] = V("client_id"), ["created_at"] = now, ["last_modified"] = now };
                    LastRequestId = (string)token["request_id"];
                    return _tables["requestTokens"][LastRequestId] = token;
                }

                // Licences, devices, trials, status and analytics (RmpSchema).
                case "listMyTeamsWithLicenses": return Arr(TeamsOf(user).Select(t => WithLicense(t, user)));
                case "getTeamLicense": return WithLicense(Team(V("team_id"), user), user)["license"];
                case "getTeamDetails":
                    return new JObject { ["users"] = Arr(Members(Team(V("team_id"), user)).Select(m => new JObject
                    {
                        ["user_id"] = m.user, ["role"] = m.role, ["email"] = UserPoolStore.Attribute(m.user, "email"),
                        ["given_name"] = UserPoolStore.Attribute(m.user, "given_name"), ["family_name"] = UserPoolStore.Attribute(m.user, "family_name")
                    })) };
                case "listUserDevices": return Devices(user, V("team_id"));
                case "invokeDeviceAccess":
                {
                    var devices = Devices(user, V("team_id"));
                    var list = (JArray)devices["devices"];
                    if (!list.Any(d => S(d, "device_id") == V("device_id")))
                    {
                        if (list.Count >= FREE_PLAN_DEVICE_LIMIT) throw new GraphQLError("Device limit reached", "DeviceLimitReached");
                        list.Add(new JObject { ["device_id"] = V("device_id"), ["device_name"] = V("device_name"), ["time_invoked"] = DateTime.UtcNow });
                    }
                    return Event(events, "onChangedDeviceAccess", devices);
                }
                case "revokeDeviceAccess":
                {
                    var devices = Devices(user, V("team_id"));
                    ((JArray)devices["devices"]).Where(d => S(d, "device_id") == V("device_id")).ToList().ForEach(d => d.Remove());
                    return Event(events, "onChangedDeviceAccess", devices);
                }
                case "revokeDeviceRequest":
                    return Event(events, "onRevokeDeviceRequest", new JObject
                        { ["user_id"] = user, ["team_id"] = V("team_id"), ["device_id"] = V("device_id"), ["time"] = DateTime.UtcNow });
                case "getUsedTrials":
                case "getUsedTeamTrials": return new JArray();
                case "startS2TrialSubscriptions": return new JObject { ["result"] = false, ["error_message"] = "Trials are not available on the local stand-in" };
                case "listIncidents": return Incidents;
                case "listMaintenances": return Maintenances;
                case "trackEvents":
                case "trackInMixpanel":
                    lock (_trackedEvents) _trackedEvents.Add(input.DeepClone());
                    return true;

                // Motion library and marketplace (MotionLibrarySchema): no purchase is ever made.
                case "listOrganizations": return Organizations;
                case "getOrganization": return Organizations.FirstOrDefault(o => S(o, "id") == V("id"));
                case "getMotionAssets": return new JArray(MotionAssets.Where(m => (input["ids"] ?? new JArray()).Any(i => (string)i == S(m, "id"))));
                case "downloadFreeMotionAsset":
                {
                    var motion = MotionAssets.FirstOrDefault(m => S(m, "id") == V("id")) ?? throw new GraphQLError("No such motion");
                    if (S(motion["price_category"], "id") != "FREE") throw new GraphQLError("This motion is not free", "Unauthorized");
                    return FileUrl("motion/" + V("id"));
                }
                case "downloadTeamMotionAsset": throw new GraphQLError("The team has no entitlement for this motion", "Unauthorized");
                case "listTeamItemEntitlements": return new JArray();
                case "getTeamAccountBalance": return 0;
                case "getUserTeamCart": return Rows("carts").FirstOrDefault(c => S(c, "user_id") == user && S(c, "team_id") == V("team_id") && (bool)c["active"]);
                case "createTeamCart":
                {
                    var now = DateTime.UtcNow;
                    var cart = new JObject { ["user_id"] = user, ["team_id"] = V("team_id"), ["cart_id"] = Guid.NewGuid().ToString(), ["order_id"] = null,
                        ["created_at"] = now, ["updated_at"] = now, ["item_lines"] = new JArray(), ["active"] = true };
                    return _tables["carts"][(string)cart["cart_id"]] = cart;
                }
                case "addTeamCartItem":
                case "removeCartItem":
                case "emptyCart":
                case "deleteCart":
                {
                    var cart = Get("carts", "cart_id", V("cart_id"));
                    var lines = (JArray)cart["item_lines"];
                    if (field == "addTeamCartItem" && !lines.Any(l => S(l, "id") == V("product_id")))
                        lines.Add(MotionAssets.FirstOrDefault(m => S(m, "id") == V("product_id"))?.DeepClone() ?? throw new GraphQLError("No such product"));
                    if (field == "removeCartItem") lines.Where(l => S(l, "id") == V("product_id")).ToList().ForEach(l => l.Remove());
                    if (field == "emptyCart") lines.Clear();
                    if (field == "deleteCart") cart["active"] = false;
                    cart["updated_at"] = DateTime.UtcNow;
                    return cart;
                }
                case "checkoutV2": throw new GraphQLError("Checkout is not available: the local stand-in takes no payment", "PaymentRequired");
                default: throw new GraphQLError($"Unknown field '{field}'", "ValidationError");
            }
        }

        // ---- the store ----

        private static string S(JToken o, string key) => o?[key] is JValue v && v.Type != JTokenType.Null ? v.ToString(CultureInfoInvariant) : null;
        private static readonly IFormatProvider CultureInfoInvariant = System.Globalization.CultureInfo.InvariantCulture;
        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        private static JArray Arr(IEnumerable<JToken> items) => new JArray(items.Select(i => i?.DeepClone()));
        private string FileUrl(string key) => $"{BaseUrl}/files/{key}";
        private IEnumerable<JObject> Rows(string table) => _tables[table].Values;
        private IEnumerable<JObject> Live(string table) => Rows(table).Where(o => (bool?)o["is_deleted"] != true);

        private JObject Get(string table, string idKey, string id) =>
            id != null && _tables[table].TryGetValue(id, out var o) ? o : throw new GraphQLError($"No {table} entry with {idKey} '{id}'", "NotFound");

        private JObject Create(string table, string idKey, JObject input, string user)
        {
            var o = (JObject)input.DeepClone();
            o.Remove("event_properties");
            if (S(o, idKey) == null) o[idKey] = Guid.NewGuid().ToString();
            var now = Now();
            if (((long?)o["created_at"] ?? 0) == 0) o["created_at"] = now;
            o["last_modified"] = now;
            if (S(o, "created_by") == null) o["created_by"] = user;
            o["operation"] = "CREATE";
            o["is_deleted"] = false;
            return _tables[table][S(o, idKey)] = o;
        }

        private JObject Update(string table, string idKey, JObject input)
        {
            var o = Get(table, idKey, S(input, idKey));
            var changes = (JObject)input.DeepClone();
            foreach (var k in new[] { "event_properties", "created_at", "created_by", idKey }) changes.Remove(k);
            o.Merge(changes, new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Ignore, MergeArrayHandling = MergeArrayHandling.Replace });
            o["last_modified"] = Now();
            o["operation"] = (bool?)o["is_deleted"] == true ? "DELETE" : "UPDATE";
            return o;
        }

        private JObject Delete(string table, string idKey, string id)
        {
            var o = Get(table, idKey, id);
            o["is_deleted"] = true;
            o["operation"] = "DELETE";
            o["last_modified"] = Now();
            return o;
        }

        private JObject CreateAsset(JObject input, string user)
        {
            var asset = (JObject)input.DeepClone();
            foreach (var k in new[] { "multipart_key", "multipart_upload_id", "multipart_parts", "asset_upload_url" }) asset.Remove(k);
            asset = Create("assets", "asset_id", asset, user);
            asset["server_sync_ts"] = Now();
            // The file uploaded to a temp URL (whole or in parts) becomes the asset's file.
            var temp = S(input, "temp_id");
            if (temp != null)
            {
                var parts = Enumerable.Range(1, int.MaxValue - 1).Select(i => $"temp/{temp}.part{i}").TakeWhile(_files.ContainsKey).ToList();
                var bytes = _files.TryRemove("temp/" + temp, out var whole) ? whole : parts.SelectMany(p => _files.TryRemove(p, out var b) ? b : Array.Empty<byte>()).ToArray();
                if (bytes.Length > 0) _files[$"assets/{S(asset, "team_id")}/{S(asset, "asset_id")}"] = bytes;
            }
            return asset;
        }

        private JObject CopyScene(JObject source, string team, string project, string name, string user, JObject sourceIds)
        {
            var scene = Create("scenes", "scene_id", new JObject
            {
                ["team_id"] = team, ["project_id"] = project, ["name"] = name ?? S(source, "name"), ["created_by"] = user,
                ["source_team_id"] = sourceIds["team_id"], ["source_project_id"] = sourceIds["project_id"], ["source_scene_id"] = sourceIds["scene_id"]
            }, user);
            foreach (var asset in Live("assets").Where(a => S(a, "scene_id") == S(source, "scene_id")).ToList())
            {
                var copy = (JObject)asset.DeepClone();
                copy["asset_id"] = Guid.NewGuid().ToString();
                copy["team_id"] = team;
                copy["project_id"] = project;
                copy["scene_id"] = scene["scene_id"];
                copy["created_at"] = 0;
                Create("assets", "asset_id", copy, user);
            }
            return scene;
        }

        private JObject WithAssets(JObject group)
        {
            var copy = (JObject)group.DeepClone();
            copy["assets"] = Arr((group["asset_ids"] ?? new JArray()).Select(id => _tables["assets"].GetValueOrDefault((string)id)).Where(a => a != null));
            return copy;
        }

        private JObject Thumbnail(JObject input)
        {
            var seconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var bytes = Convert.FromBase64String(S(input, "base64_string"));
            string key = null;
            if ((bool?)input["is_project_thumb"] == true)
            {
                Get("projects", "project_id", S(input, "project_id"))["thumbnail_last_modified"] = seconds;
                key = $"thumbnail/project/{S(input, "project_id")}/{seconds}.jpg";
            }
            if ((bool?)input["is_scene_thumb"] == true)
            {
                Get("scenes", "scene_id", S(input, "scene_id"))["thumbnail_last_modified"] = seconds;
                key = $"thumbnail/scene/{S(input, "scene_id")}";
            }
            if (key == null) throw new GraphQLError("Neither a scene nor a project thumbnail");
            _files[key] = bytes;
            return new JObject { ["project_id"] = input["project_id"], ["scene_id"] = input["scene_id"], ["thumb_url"] = FileUrl(key) };
        }

        private JObject Avatar(string user) => _avatars.TryGetValue(user, out var url) ? new JObject { ["user_id"] = user, ["image_url"] = url } : null;

        private long NextServerTs() => _lastServerTs = Math.Max(Now(), _lastServerTs + 1);

        private JObject Changes(JObject input)
        {
            var since = (long?)input["last_synced_timestamp"] ?? 0;
            var list = _changes.Where(c => S(c, "scene_id") == S(input, "scene_id") && S(c, "asset_id") == S(input, "asset_id") && (long)c["server_ts"] > since).ToList();
            return new JObject
            {
                ["scene_id"] = input["scene_id"], ["asset_id"] = input["asset_id"], ["change_list"] = Arr(list),
                ["last_server_ts"] = list.Count > 0 ? list.Max(c => (long)c["server_ts"]) : since
            };
        }

        /// <summary>The user's teams; a user with none gets a personal team, on the free plan.</summary>
        private List<JObject> TeamsOf(string user)
        {
            var teams = Rows("teams").Where(t => Members(t).Any(m => m.user == user)).ToList();
            if (teams.Count == 0)
            {
                var team = new JObject
                {
                    ["type"] = "PERSONAL", ["name"] = (UserPoolStore.Attribute(user, "email") ?? user) + "'s team", ["team_id"] = Guid.NewGuid().ToString(),
                    ["rmp_owners"] = new JArray(user), ["rmp_billing_admins"] = new JArray(), ["rmp_members"] = new JArray(), ["rmp_creators"] = new JArray(),
                    ["rmp_viewers"] = new JArray(), ["deleted"] = false, ["created_at"] = DateTime.UtcNow, ["created_by"] = user
                };
                teams.Add(_tables["teams"][(string)team["team_id"]] = team);
            }
            return teams;
        }

        private JObject Team(string teamId, string user) =>
            TeamsOf(user).FirstOrDefault(t => S(t, "team_id") == teamId) ?? throw new GraphQLError("Not a member of this team", "Unauthorized");

        private static IEnumerable<(string user, string role)> Members(JObject team) =>
            new[] { ("rmp_owners", "OWNER"), ("rmp_billing_admins", "BILLING_ADMIN"), ("rmp_creators", "CREATOR"), ("rmp_members", "MEMBER"), ("rmp_viewers", "VIEWER") }
                .SelectMany(r => (team[r.Item1] ?? new JArray()).Select(u => ((string)u, r.Item2)));

        private JObject WithLicense(JObject team, string user)
        {
            var copy = (JObject)team.DeepClone();
            copy["license"] = new JObject
            {
                ["team_id"] = team["team_id"], ["role"] = Members(team).First(m => m.user == user).role, ["plan"] = "FREE", ["trial_sub_id"] = null, ["expires_at"] = TeamEntitlements.GetValueOrDefault(S(team, "team_id"))?["expires_at"],
                ["entitlements"] = TeamEntitlements.TryGetValue(S(team, "team_id"), out var set) ? set.DeepClone()
                    : new JObject { ["plan"] = "FREE", ["access_export_file_formats"] = new JArray() }
            };
            return copy;
        }

        private JObject Devices(string user, string team) =>
            _tables["devices"].TryGetValue($"{user}|{team}", out var d) ? d
                : _tables["devices"][$"{user}|{team}"] = new JObject { ["user_id"] = user, ["team_id"] = team, ["device_limit"] = FREE_PLAN_DEVICE_LIMIT, ["devices"] = new JArray() };

        private static JObject Event(List<(string, JObject)> events, string name, JObject obj)
        {
            events.Add((name, (JObject)obj.DeepClone()));
            return obj;
        }

        private static JObject AssetEvent(List<(string, JObject)> events, JObject asset)
        {
            Event(events, "onAssetEvent", asset);
            if (S(asset, "scene_id") != null) Event(events, "onSceneAssetEvent", asset);
            return asset;
        }

        // ---- realtime ----

        private sealed class Subscriber
        {
            public WebSocket Socket;
            public SemaphoreSlim SendLock;
            public string Id, Field;
            public Dictionary<string, string> Args;
        }

        private async Task Realtime(HttpListenerContext ctx)
        {
            // Any WebSocket at /realtime is accepted at once, unlike AppSync's realtime endpoint,
            // which takes the authorization header and payload as URL query parameters, expects
            // connection_init, answers it with connection_ack, and sends periodic ka messages,
            // none of which happen here.
            var socket = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
            var sendLock = new SemaphoreSlim(1, 1);
            var buffer = new byte[16 * 1024];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    using var text = new MemoryStream();
                    WebSocketReceiveResult r;
                    do
                    {
                        r = await socket.ReceiveAsync(buffer, CancellationToken.None);
                        if (r.MessageType == WebSocketMessageType.Close) return;
                        text.Write(buffer, 0, r.Count);
                    } while (!r.EndOfMessage);
                    // In this stub, query and token sit at the top level of the start message;
                    // AppSync's start message carries them inside payload, with the query document
                    // as a JSON string under data and the authorization under extensions.
                    var message = JObject.Parse(Encoding.UTF8.GetString(text.ToArray()));
                    var id = (string)message["id"];
                    if ((string)message["type"] == "stop")
                    {
                        // A stop only drops the subscription; AppSync answers a stop with a
                        // complete message.
                        lock (_subscribers) _subscribers.RemoveAll(s => s.Socket == socket && s.Id == id);
                        continue;
                    }
                    var match = s_operation.Match((string)message["query"] ?? "");
                    var field = match.Groups[3].Value;
                    // Errors here carry a top-level message field, whereas AppSync puts an errors
                    // array under payload.
                    if (!match.Success || match.Groups[1].Value != "subscription")
                        await Send(socket, sendLock, new JObject { ["type"] = "error", ["id"] = id, ["message"] = "Not a subscription" });
                    else if (field != "onTokenChange" && UserPoolStore.UserIdForToken((string)message["token"]) == null)
                        await Send(socket, sendLock, new JObject { ["type"] = "error", ["id"] = id, ["message"] = "Unauthorized" });
                    else
                    {
                        // Arguments are read only as name:"string" pairs written inline in the
                        // subscription; variables sent with it are ignored, unlike AppSync, which
                        // also accepts arguments as variables.
                        var args = s_inlineArg.Matches(match.Groups[5].Value).ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
                        lock (_subscribers) _subscribers.Add(new Subscriber { Socket = socket, SendLock = sendLock, Id = id, Field = field, Args = args });
                        await Send(socket, sendLock, new JObject { ["type"] = "start_ack", ["id"] = id });
                    }
                }
            }
            catch (Exception)
            {
                // The client went away.
            }
            finally
            {
                lock (_subscribers) _subscribers.RemoveAll(s => s.Socket == socket);
            }
        }

        /// <summary>Pushes obj to each subscriber of the field whose arguments all match obj's fields.</summary>
        private void Publish(string field, JObject obj)
        {
            List<Subscriber> targets;
            lock (_subscribers) targets = _subscribers.Where(s => s.Field == field && s.Args.All(a => S(obj, a.Key) == a.Value)).ToList();
            foreach (var s in targets)
            {
                _ = Send(s.Socket, s.SendLock, new JObject { ["type"] = "data", ["id"] = s.Id, ["payload"] = new JObject { ["data"] = new JObject { [field] = obj } } });
            }
        }

        private static async Task Send(WebSocket socket, SemaphoreSlim sendLock, JObject message)
        {
            await sendLock.WaitAsync();
            try { await socket.SendAsync(Encoding.UTF8.GetBytes(message.ToString(Formatting.None)), WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (Exception) { }
            finally { sendLock.Release(); }
        }
    }
}
