/*
 * Sends GraphQL requests over HTTP and keeps live subscriptions on one shared WebSocket. Query and
 * Mutation both go through Send, which posts through the retry policy when one is set and turns an
 * error array into an exception or null. Queries may be cached, and each successful mutation
 * empties that cache. Subscribe registers an entry keyed by query text, connects lazily, sends
 * start and waits for the receive loop to complete the entry's acknowledgement. When the socket
 * ends, the loop fails pending acknowledgements, reconnects and restarts the subscriptions that
 * had been accepted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GarmeDor.core;
using GraphQL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarmeDor.clients
{
	/// <summary>
	/// A GraphQL client of the AppSync backend. Queries and mutations are POSTs of {query, variables} to the API URL,
	/// with the signed-in user's token in the Authorization header; answers are {data, errors}. Subscriptions share one
	/// WebSocket to the realtime URL, on which the client sends {type:"start", id, query, token} and {type:"stop", id},
	/// and the server answers {type:"start_ack"|"error", id} and pushes {type:"data", id, payload:{data}}.
	/// </summary>
	public abstract class AppSyncClient
	{
		/// <summary>
		/// One HttpClient serves every instance; each attempt times out after 30 seconds, which
		/// surfaces as a TaskCanceledException that the retry policy can see.
		/// </summary>
		private static readonly HttpClient s_http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		private static readonly TimeSpan SUBSCRIBE_TIMEOUT = TimeSpan.FromSeconds(10);

		protected readonly ILogger _logger;
		private readonly string _apiUrl;
		private readonly string _realtimeUrl;
		private readonly ResiliencePolicy _policy;
		/// <summary>
		/// Cached response bodies, keyed by query text plus the serialized variables, each with its
		/// expiry time in UTC.
		/// </summary>
		private readonly ConcurrentDictionary<string, (DateTime expiresAt, JObject body)> _cache = new ConcurrentDictionary<string, (DateTime, JObject)>();
		/// <summary>
		/// Subscriptions keyed by query text, so a query has at most one subscription.
		/// </summary>
		private readonly ConcurrentDictionary<string, Subscription> _subscriptions = new ConcurrentDictionary<string, Subscription>();
		/// <summary>
		/// _connectLock stops concurrent callers from opening two sockets; _sendLock serialises
		/// sends, since a ClientWebSocket allows one send at a time.
		/// </summary>
		private readonly SemaphoreSlim _connectLock = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
		private ClientWebSocket _socket;

		/// <summary>Gives the signed-in user's token for each request; null or empty sends none.</summary>
		public Func<string> AuthToken { get; set; }

		protected AppSyncClient(ILogger logger, string apiUrl, string realtimeId, ResiliencePolicy policy)
		{
			_logger = logger;
			_apiUrl = apiUrl;
			_realtimeUrl = realtimeId;
			_policy = policy;
		}

		/// <summary>Runs a query. With a cache_TTL (and not disable_cache), the same query and variables answer from
		/// the cache until the TTL passes or a mutation is made. Errors throw when throwOnError, else give null.</summary>
		public async Task<GraphQLResponse<T>> Query<T>(string query, object variables = null, bool throwOnError = false, TimeSpan? cache_TTL = null, bool disable_cache = false)
		{
			// Only cached queries build a key: a TTL of 5 s with variables new { id = 1 } keys on
			// the query text followed by {"id":1}.
			var key = cache_TTL.HasValue && !disable_cache ? query + JsonConvert.SerializeObject(variables) : null;
			// Expired entries stay in the dictionary until the next successful fetch overwrites
			// them.
			if (key != null && _cache.TryGetValue(key, out var hit) && hit.expiresAt > DateTime.UtcNow)
			{
				return ToResponse<T>(hit.body);
			}
			var body = await Send(query, variables, throwOnError);
			if (body != null && key != null)
			{
				_cache[key] = (DateTime.UtcNow + cache_TTL.Value, body);
			}
			return body == null ? null : ToResponse<T>(body);
		}

		public async Task<GraphQLResponse<T>> Mutation<T>(string query, object variables = null, bool throwOnError = false)
		{
			var body = await Send(query, variables, throwOnError);
			if (body == null)
			{
				return null;
			}
			// A successful mutation drops every cached query, because it may change what they
			// return.
			_cache.Clear();
			return ToResponse<T>(body);
		}

		/// <summary>Starts a subscription; the handler gets each pushed event. True once the server accepted it.</summary>
		public async Task<bool> Subscribe<T>(string query, Action<GraphQLResponse<T>> handler)
		{
			// Any earlier subscription to the same query is removed first, with a stop message if
			// the socket is open.
			Unsubscribe(query);
			var subscription = new Subscription(Guid.NewGuid().ToString("N"), data => handler(ToResponse<T>(new JObject { ["data"] = data })));
			// Registered before start is sent, so the receive loop can find the entry when
			// start_ack arrives.
			_subscriptions[query] = subscription;
			try
			{
				var socket = await Connect();
				await SendMessage(socket, new JObject { ["type"] = "start", ["id"] = subscription.Id, ["query"] = query, ["token"] = AuthToken?.Invoke() });
				// WaitAsync throws a TimeoutException after 10 seconds, which the catch logs. A
				// timeout, an error reply or any exception leaves the entry to be removed below.
				if (await subscription.Acknowledged.Task.WaitAsync(SUBSCRIBE_TIMEOUT))
				{
					return true;
				}
			}
			catch (Exception e)
			{
				_logger.Warning(e, "Subscribing failed");
			}
			_subscriptions.TryRemove(query, out _);
			return false;
		}

		public void Unsubscribe(string query)
		{
			if (!_subscriptions.TryRemove(query, out var subscription))
			{
				return;
			}
			// Read once, so the state check and the stop message use the same socket; the send is
			// not awaited.
			var socket = _socket;
			if (socket?.State == WebSocketState.Open)
			{
				_ = SendMessage(socket, new JObject { ["type"] = "stop", ["id"] = subscription.Id });
			}
		}

		private async Task<JObject> Send(string query, object variables, bool throwOnError)
		{
			var payload = JsonConvert.SerializeObject(new { query, variables });
			JObject body;
			try
			{
				body = _policy == null ? await Post(payload, CancellationToken.None) : await _policy.ExecuteAsync(ct => Post(payload, ct));
			}
			catch (Exception e) when (!throwOnError)
			{
				// Transport failures become null only when the caller did not ask to throw;
				// otherwise the exception propagates.
				_logger.Warning(e, "AppSync request failed");
				return null;
			}
			if (body["errors"] is JArray errors && errors.Count > 0)
			{
				var message = string.Join("; ", errors.Select(e => (string)e["message"]));
				if (throwOnError)
				{
					// Only the first error's errorType picks the ApiResult, while the message
					// joins the messages of all errors.
					throw new ApiException("GraphQL error: " + message, ApiException.ResultFromErrorType((string)errors[0]["errorType"]));
				}
				_logger.Warning("GraphQL error: {Message}", message);
				return null;
			}
			return body;
		}

		private async Task<JObject> Post(string payload, CancellationToken ct)
		{
			using var request = new HttpRequestMessage(HttpMethod.Post, _apiUrl) { Content = new StringContent(payload, Encoding.UTF8, "application/json") };
			var token = AuthToken?.Invoke();
			if (!string.IsNullOrEmpty(token))
			{
				request.Headers.TryAddWithoutValidation("Authorization", token);
			}
			using var response = await s_http.SendAsync(request, ct);
			// Only 5xx statuses throw, and that is what lets the retry policy retry them; other
			// statuses are parsed as a GraphQL body.
			if ((int)response.StatusCode >= 500)
			{
				throw new HttpRequestException($"AppSync answered {(int)response.StatusCode}");
			}
			// Refusals (401, 400) carry {"errors":[...]} too.
			return JObject.Parse(await response.Content.ReadAsStringAsync(ct));
		}

		/// <summary>
		/// A missing or non-object data field leaves Data at the default of T, which is null for
		/// reference types.
		/// </summary>
		private static GraphQLResponse<T> ToResponse<T>(JObject body) =>
			new GraphQLResponse<T> { Data = body["data"] is JObject data ? data.ToObject<T>() : default };

		private async Task<ClientWebSocket> Connect()
		{
			await _connectLock.WaitAsync();
			try
			{
				// Reuses an open socket; a closed or aborted one is replaced by a new connection.
				if (_socket?.State == WebSocketState.Open)
				{
					return _socket;
				}
				var socket = new ClientWebSocket();
				await socket.ConnectAsync(new Uri(_realtimeUrl), CancellationToken.None);
				_socket = socket;
				// The receive loop runs unawaited for the socket's lifetime and handles
				// reconnection when it ends.
				_ = ReceiveLoop(socket);
				return socket;
			}
			finally
			{
				_connectLock.Release();
			}
		}

		private async Task SendMessage(ClientWebSocket socket, JObject message)
		{
			await _sendLock.WaitAsync();
			try
			{
				await socket.SendAsync(Encoding.UTF8.GetBytes(message.ToString(Formatting.None)), WebSocketMessageType.Text, true, CancellationToken.None);
			}
			finally
			{
				_sendLock.Release();
			}
		}

		private async Task ReceiveLoop(ClientWebSocket socket)
		{
			// Frames are gathered until EndOfMessage, so messages larger than 16 KB arrive whole.
			var buffer = new byte[16 * 1024];
			try
			{
				while (socket.State == WebSocketState.Open)
				{
					using var text = new MemoryStream();
					WebSocketReceiveResult result;
					do
					{
						result = await socket.ReceiveAsync(buffer, CancellationToken.None);
						if (result.MessageType == WebSocketMessageType.Close)
						{
							// A Close frame ends the loop through the finally block, which then
							// starts resubscription.
							return;
						}
						text.Write(buffer, 0, result.Count);
					} while (!result.EndOfMessage);

					var message = JObject.Parse(Encoding.UTF8.GetString(text.ToArray()));
					var id = (string)message["id"];
					// Matches messages to subscriptions by id; with an unknown id, subscription is
					// null and the message has no effect.
					var subscription = _subscriptions.Values.FirstOrDefault(s => s.Id == id);
					switch ((string)message["type"])
					{
						case "start_ack":
							subscription?.Acknowledged.TrySetResult(true);
							break;
						case "error":
							_logger.Warning("Subscription refused: {Message}", (string)message["message"]);
							subscription?.Acknowledged.TrySetResult(false);
							break;
						case "data":
							try
							{
								subscription?.OnData(message["payload"]?["data"]);
							}
							catch (Exception e)
							{
								_logger.Error(e, "A subscription handler failed");
							}
							break;
					}
				}
			}
			catch (Exception e)
			{
				_logger.Warning(e, "The realtime connection ended");
			}
			finally
			{
				// Accepted subscriptions are collected before every pending acknowledgement is set
				// to false, so only those are resumed and waiting subscribers get false.
				var active = _subscriptions.Where(p => p.Value.Acknowledged.Task.IsCompleted && p.Value.Acknowledged.Task.Result).ToList();
				foreach (var subscription in _subscriptions.Values)
				{
					subscription.Acknowledged.TrySetResult(false);
				}
				if (active.Count > 0)
				{
					_ = Resubscribe(active);
				}
			}
		}

		/// <summary>
		/// Connects once and sends start again under each subscription's old id, skipping any that
		/// were removed or replaced in the meantime; a failure is only logged.
		/// </summary>
		private async Task Resubscribe(List<KeyValuePair<string, Subscription>> active)
		{
			try
			{
				var socket = await Connect();
				foreach (var pair in active)
				{
					if (_subscriptions.TryGetValue(pair.Key, out var current) && current == pair.Value)
					{
						await SendMessage(socket, new JObject { ["type"] = "start", ["id"] = pair.Value.Id, ["query"] = pair.Key, ["token"] = AuthToken?.Invoke() });
					}
				}
			}
			catch (Exception e)
			{
				_logger.Warning(e, "Resubscribing failed");
			}
		}

		/// <summary>
		/// Holds a subscription's protocol id, its data callback and its acknowledgement, whose
		/// continuations run asynchronously so that completing it in the receive loop does not run
		/// subscriber code inline.
		/// </summary>
		private sealed class Subscription
		{
			public readonly string Id;
			public readonly Action<JToken> OnData;
			public readonly TaskCompletionSource<bool> Acknowledged = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

			public Subscription(string id, Action<JToken> onData)
			{
				Id = id;
				OnData = onData;
			}
		}
	}
}
