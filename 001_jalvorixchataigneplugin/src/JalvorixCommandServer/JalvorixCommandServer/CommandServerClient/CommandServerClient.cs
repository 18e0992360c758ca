/*
 * Runs a client for a framed JSON protocol over a network connection: callers queue commands and
 * get tasks that complete when a matching response arrives, and they can subscribe callbacks to
 * published events. The constructor connects and then starts two thread-pool loops that share one
 * cancellation token. SenderWorker drains the queue of pending commands and writes each one as a
 * packet. ReceiverWorker reads packets, completes waiting commands by TrackId, and dispatches
 * events to subscriptions. A command moves from _commandsToSend to _commandsWaitingResponse before
 * it is written, and either loop ending disposes the client, which cancels the shared token and
 * closes the connection.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Jalvorix.CommandServerClient
{
    /// <summary>
    /// Owns the connection and both worker loops. An instance is connected as soon as it is
    /// constructed, and it rejects new commands once Dispose has run, whether a caller or an
    /// exiting worker loop called it.
    /// </summary>
    public class CommandServerClient : IDisposable
    {
        /// <summary>
        /// Raised after the first Dispose call has cancelled the workers and disposed the
        /// connection; later calls return early and do not raise it again.
        /// </summary>
        public EventHandler<EventArgs> Disposed;
        public const int DEFAULT_PORT = 45451;

        /// <summary>
        /// Shared by all instances and built lazily by GetJsonSerializer; it is used only to
        /// deserialize responses, not events.
        /// </summary>
        private static JsonSerializer s_jsonSerializer;

        /// <summary>
        /// Maps a topic key to the subscriptions on that topic, keyed by subscription Id. Keys are
        /// "publisher:topic" for Subscribe and "publisher:topic:deviceId" for DeviceSubscribe, and
        /// ReceiverWorker builds the same strings to look them up.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<Guid, ISubscription>> _subscriptions =
            new ConcurrentDictionary<string, ConcurrentDictionary<Guid, ISubscription>>();

        private readonly INetworkClient _networkClient;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly object _lockObject = new object();
        private readonly ILogger _logger;
        /// <summary>
        /// Set by SendCommand after it queues a command, which wakes SenderWorker from its Wait.
        /// </summary>
        private readonly ManualResetEventSlim _resetEvent = new ManualResetEventSlim();
        /// <summary>
        /// Commands queued by SendCommand and not yet taken by SenderWorker, keyed by TrackId; a
        /// second command whose TrackId is already queued is refused with
        /// InvalidOperationException.
        /// </summary>
        private readonly ConcurrentDictionary<string, CommandTask> _commandsToSend =
            new ConcurrentDictionary<string, CommandTask>();

        /// <summary>
        /// Commands taken by the sender and awaiting a reply, keyed by TrackId so ReceiverWorker
        /// can match the response's TrackId field.
        /// </summary>
        private readonly ConcurrentDictionary<string, CommandTask> _commandsWaitingResponse =
            new ConcurrentDictionary<string, CommandTask>();


        private const byte HEADER_MARKER = 220; // 0xDC
        private const byte VERSION = 1;
        /// <summary>
        /// Payload types sit in the fourth header byte. The client only sends command packets, and
        /// ReceiverWorker treats a received command packet as a protocol error.
        /// </summary>
        private const byte COMMAND_PAYLOAD_TYPE = 1;
        private const byte RESPONSE_OK_PAYLOAD_TYPE = 2;
        private const byte RESPONSE_ERROR_PAYLOAD_TYPE = 3;
        private const byte EVENT_PAYLOAD_TYPE = 4;

        /// <summary>
        /// Size of the initial receive buffer; ReceiverWorker rents a larger one when a payload
        /// does not fit.
        /// </summary>
        private const int MAX_BUFFER_SIZE = 32 * 1024; // 32k

        private const int DEFAULT_TIMEOUT_IN_SECONDS = 30;

        /// <summary>
        /// Deadline for a response, applied by the first SendCommand overload only when no token is
        /// passed and by the generic overload always.
        /// </summary>
        public TimeSpan Timeout { get; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Connects synchronously before the workers are queued, so an exception from Connect
        /// leaves the constructor with no loop started. Both workers get the same token, which
        /// Dispose cancels.
        /// </summary>
        public CommandServerClient(ILogger logger, IPEndPoint endPoint, INetworkClient networkClient = null, TimeSpan? timeout = default)
        {
            _logger = logger;
            _networkClient = networkClient ?? new TcpNetworkClient();
            _networkClient.Connect(endPoint);
            Timeout = timeout ?? TimeSpan.FromSeconds(DEFAULT_TIMEOUT_IN_SECONDS);

            ThreadPool.QueueUserWorkItem(SenderWorker, _cancellationTokenSource.Token);
            ThreadPool.QueueUserWorkItem(ReceiverWorker, _cancellationTokenSource.Token);
        }

        public void Dispose()
        {
            lock (_lockObject)
            {
                // Makes Dispose idempotent, which matters because both workers call it when they
                // exit and a caller may call it as well.
                if (IsDisposed) return;
                _cancellationTokenSource.Cancel();
                _networkClient.Dispose();
                IsDisposed = true;
            }

            // Raised outside the lock, so handlers do not run while _lockObject is held.
            Disposed?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Queues a command and returns a task that ReceiverWorker completes with the deserialized
        /// Response, or faults with a ResponseException when the server reports an error. When
        /// cancellationToken is null, a timer source of Timeout is used; when a token is given, no
        /// timeout applies. Either is linked to the client's own token, so Dispose cancels every
        /// pending command.
        /// </summary>
        public Task<Response> SendCommand(Command command, CancellationToken? cancellationToken = default)
        {
            ThrowIfDisposed();
            if (_cancellationTokenSource.IsCancellationRequested)
                throw new OperationCanceledException();

            CancellationTokenSource timeoutCts = cancellationToken == null ? new CancellationTokenSource(Timeout) : null;
            CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken ?? timeoutCts.Token, _cancellationTokenSource.Token);
            // The UtcNow ticks stamp sets the send order, because SenderWorker writes queued
            // commands in ascending Timestamp.
            CommandTask commandTask = CreateCommandTask<Response>(command, DateTime.UtcNow.Ticks, cts.Token);
            if (!_commandsToSend.TryAdd(commandTask.Command.TrackId, commandTask))
            {
                throw new InvalidOperationException("Unable to send command. Failed to add in queue.");
            }
            _resetEvent.Set();
            var task = commandTask.Task as Task<Response>;
            // The linked sources are disposed only after the task settles, since the cancellation
            // registration inside CommandTask depends on them until then.
            task.ContinueWith(_ =>
            {
                cts.Dispose();
                timeoutCts?.Dispose();
            }, TaskScheduler.Default);

            return task;
        }
        /// <summary>
        /// Follows the same flow as the non-generic overload but deserializes into
        /// Response&lt;TResponse&gt;, and the Timeout timer always applies alongside the caller's
        /// token. Example: with the default 30-second Timeout and a caller token cancelled after 5
        /// seconds, the caller's token fires first and cancels the task.
        /// </summary>
        public Task<Response<TResponse>> SendCommand<TResponse>(Command command, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            if (_cancellationTokenSource.IsCancellationRequested)
                throw new OperationCanceledException();

            CancellationTokenSource timeoutCts = new CancellationTokenSource(Timeout);
            CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token, _cancellationTokenSource.Token);
            var commandTask = CreateCommandTask<Response<TResponse>>(command, DateTime.UtcNow.Ticks, cts.Token);
            if (!_commandsToSend.TryAdd(commandTask.Command.TrackId, commandTask))
            {
                throw new InvalidOperationException("Unable to send command. Failed to add in queue.");
            }
            _resetEvent.Set();
            var task = commandTask.Task as Task<Response<TResponse>>;
            task.ContinueWith(_ =>
            {
                cts.Dispose();
                timeoutCts.Dispose();
            }, TaskScheduler.Default);

            return task;
        }

        /// <summary>
        /// Sends a Subscribe command naming one publisher and its topics. Only after a successful
        /// response does it register a Subscription under "publisher:topic" for each topic. The
        /// returned IDisposable is that Subscription, and disposing it removes it from each topic's
        /// dictionary. Events arriving before the response settles find no registration from this
        /// call.
        /// </summary>
        public Task<IDisposable> Subscribe<TResult>(string publisher, IEnumerable<string> topics, Func<TResult, Task> callback)
        {
            // Materialized once, so the command, the Subscription and the registration loop all
            // see the same topics even if the sequence is lazy.
            var topicsArray = topics.ToArray();
            var command = new Command("Subscribe", new[]
            {
                new Command.CommandArgument("Publishers", new[]
                {
                    new
                    {
                        Publisher = publisher,
                        Topics = topicsArray
                    }
                })
            });

            return SendCommand(command).ContinueWith<IDisposable>(task =>
            {
                // A faulted SendCommand task, including one faulted by a server error response,
                // surfaces here wrapped in a new exception whose InnerException is the task's
                // AggregateException.
                if (task.IsFaulted)
                    throw new Exception("Failed to subscribe", task.Exception);

                if (task.Result.Status == "Error")
                    throw new ResponseException(task.Result.Error);

                // This removal callback rebuilds the same key used in the loop below. It runs once
                // per topic when the subscription is disposed.
                var subscription = new Subscription<TResult>(publisher, topicsArray, callback, (id, topic) =>
                {
                    var topicKey = $"{publisher}:{topic}";
                    if (_subscriptions.TryGetValue(topicKey, out var subscriptionById))
                    {
                        subscriptionById.TryRemove(id, out _);
                    }
                });

                foreach (var topic in topicsArray)
                {
                    // AddOrUpdate either creates a per-topic dictionary holding just this
                    // subscription or adds the subscription to the existing one, so several
                    // callbacks can share one topic.
                    _subscriptions.AddOrUpdate($"{publisher}:{topic}", _ =>
                        new ConcurrentDictionary<Guid, ISubscription>(new[] { new KeyValuePair<Guid, ISubscription>(subscription.Id, subscription) }), (_, collection) =>
                        {
                            collection.TryAdd(subscription.Id, subscription);
                            return collection;
                        });
                }

                return subscription;
            });
        }
        /// <summary>
        /// Works like Subscribe but sends DeviceSubscribe with a DeviceId argument and registers
        /// under "publisher:topic:deviceId". ReceiverWorker tries that key only when no plain
        /// "publisher:topic" key exists, and it takes the device id from EventData.DeviceId.
        /// Example: deviceId 7 on publisher P and topic T registers "P:T:7", which an event
        /// carrying DeviceId 7 matches when nothing is registered under "P:T".
        /// </summary>
        public Task<IDisposable> DeviceSubscribe<TResult>(long deviceId, string publisher, IEnumerable<string> topics, Func<TResult, Task> callback)
        {
            var topicsArray = topics.ToArray();
            var command = new Command("DeviceSubscribe", new[]
            {
                new Command.CommandArgument("DeviceId", deviceId),
                new Command.CommandArgument("Publishers", new[]
                {
                    new
                    {
                        Publisher = publisher,
                        Topics = topicsArray
                    }
                })
            });

            return SendCommand(command).ContinueWith<IDisposable>(task =>
            {
                if (task.IsFaulted)
                    throw new Exception("Failed to subscribe", task.Exception);

                if (task.Result.Status == "Error")
                    throw new ResponseException(task.Result.Error);

                var subscription = new Subscription<TResult>(publisher, topicsArray, callback, (id, topic) =>
                {
                    var topicKey = $"{publisher}:{topic}:{deviceId}";
                    if (_subscriptions.TryGetValue(topicKey, out var subscriptionById))
                    {
                        subscriptionById.TryRemove(id, out _);
                    }
                });

                foreach (var topic in topicsArray)
                {
                    _subscriptions.AddOrUpdate($"{publisher}:{topic}:{deviceId}", _ => 
                        new ConcurrentDictionary<Guid, ISubscription>(new[]{ new KeyValuePair<Guid, ISubscription>(subscription.Id, subscription) }), (_, collection) =>
                    {
                        collection.TryAdd(subscription.Id, subscription);
                        return collection;
                    });
                }

                return subscription;
            });
        }

        /// <summary>
        /// Runs on the thread pool until the shared token is cancelled, sending queued commands
        /// oldest first and then blocking on _resetEvent until SendCommand signals. Because it is
        /// async void, every exception is caught inside. Cancellation ends the loop and cancels
        /// commands still queued, while any other error fails them with that exception; both paths
        /// dispose the client.
        /// </summary>
        private async void SenderWorker(object state)
        {
            if (state is not CancellationToken cancellationToken) return;

            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        while (!_commandsToSend.IsEmpty)
                        {
                            // Works on a snapshot ordered by Timestamp; commands queued during the
                            // pass are picked up by the next turn of the surrounding while.
                            KeyValuePair<string, CommandTask>[] commandsToSend = _commandsToSend.ToArray();
                            foreach (var valuePair in commandsToSend.OrderBy(x => x.Value.Timestamp))
                            {
                                // TryRemove fails when the command's token callback has already
                                // removed it after the snapshot was taken.
                                if (!_commandsToSend.TryRemove(valuePair.Key, out CommandTask commandTask))
                                {
                                    continue;
                                }

                                // A command cancelled or timed out while it was still queued is
                                // dropped without being sent.
                                if (commandTask.Task.IsCompleted)
                                {
                                    commandTask.Unregister();
                                    continue;
                                }

                                try
                                {
                                    // The command enters the waiting set before the write, so a
                                    // response arriving immediately can be matched. The write
                                    // happens only if this TryAdd succeeds.
                                    if (_commandsWaitingResponse.TryAdd(commandTask.Command.TrackId, commandTask))
                                    {
                                        // Send the packet
                                        var dataPacket = CreateDataPacket(commandTask.Command);
                                        await _networkClient.WriteAsync(dataPacket, 0, dataPacket.Length, cancellationToken);
                                    }
                                }
                                catch (OperationCanceledException)
                                {
                                    // Cancellation during a write cancels this command and
                                    // rethrows to leave the batch. The loop-level catch swallows
                                    // the exception, and the while condition then decides whether
                                    // to stop.
                                    commandTask.TrySetCanceled();
                                    commandTask.Unregister();
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    // Any other write failure faults only this command, and the
                                    // batch continues with the rest.
                                    commandTask.TrySetException(ex);
                                    commandTask.Unregister();
                                }
                            }

                        }

                        // Wait for new commands to send
                        _resetEvent.Wait(cancellationToken);
                        // Reset after waking, so the next Wait blocks until another SendCommand
                        // calls Set.
                        _resetEvent.Reset();
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }

                // Normal exit after cancellation: the client is closed and every command still
                // queued is cancelled.
                Dispose();
                ClearCommandsToSend(x => x.TrySetCanceled());
            }
            catch (Exception ex)
            {
                Dispose();
                ClearCommandsToSend(x => x.TrySetException(ex));
            }
        }

        /// <summary>
        /// Reads one packet at a time. A header of Header.Size bytes is read into the start of a
        /// pooled buffer and checked, then PayloadSize bytes are read into the same buffer and
        /// decoded as UTF-8 JSON. Response packets settle the waiting command with the same
        /// TrackId, event packets go to subscriptions, and a command packet or a bad header ends
        /// the loop with an error. On exit it settles every waiting command, returns the buffer to
        /// the pool and disposes the client.
        /// </summary>
        private async void ReceiverWorker(object state)
        {
            if (state is not CancellationToken cancellationToken) return;
            var buffer = ArrayPool<byte>.Shared.Rent(MAX_BUFFER_SIZE);
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // Read the header first
                        await ReadAtLeastAsyncCore(_networkClient, buffer.AsMemory(0, Header.Size), Header.Size, true, cancellationToken);
                        // CastToStruct reads from offset 0, so the header must sit at the start of
                        // the buffer. PayloadSize comes out in the machine's byte order, which
                        // matches how CreateDataPacket writes it.
                        var header = CastToStruct<Header>(buffer);
                        if (header.Marker != HEADER_MARKER
                            || header.HeaderVersion != VERSION
                            || header.HeaderSize != Header.Size)
                        {
                            // This is not an OperationCanceledException, so it escapes the
                            // per-packet catch and reaches the outer one, which fails all waiting
                            // commands.
                            throw new InvalidOperationException("RCSP PROTOCOL ERROR");
                        }

                        // Read the payload
                        var payloadSize = (int)header.PayloadSize;
                        // Example: if the rented buffer is 32,768 bytes and the payload is 40,000,
                        // a buffer of at least 40,000 bytes is rented and the old one returned.
                        // The larger buffer stays in use for later packets and is returned in
                        // finally.
                        if (payloadSize > buffer.Length)
                        {
                            var largerBuffer = ArrayPool<byte>.Shared.Rent(payloadSize);
                            ArrayPool<byte>.Shared.Return(buffer);
                            buffer = largerBuffer;
                        }
                        await ReadAtLeastAsyncCore(_networkClient, buffer.AsMemory(0, payloadSize), payloadSize, true, cancellationToken);

                        // Only the first payloadSize bytes are decoded, because a pooled buffer
                        // can be longer and hold earlier data past that point.
                        var json = Encoding.UTF8.GetString(buffer, 0, payloadSize);
                        _logger.Debug("Payload received: {Json}", json);

                        // Both response types take the same path here; which branch runs below
                        // depends on the Status field in the JSON, not on the header type.
                        if ((header.PayloadType == RESPONSE_OK_PAYLOAD_TYPE
                            || header.PayloadType == RESPONSE_ERROR_PAYLOAD_TYPE))
                        {
                            // Try to deserialize it
                            var jObject = JObject.Parse(json);

                            var trackId = jObject.Value<string>("TrackId");
                            var status = jObject.Value<string>("Status");

                            // A response whose TrackId is not waiting, for example one arriving
                            // after its command was cancelled and removed, is ignored.
                            if (_commandsWaitingResponse.TryRemove(trackId, out var commandTask))
                            {
                                if (status == "Error")
                                {
                                    // The Error object becomes a ResponseException, which faults
                                    // the caller's task.
                                    var error = jObject["Error"].ToObject<Error>();
                                    if (error != null)
                                    {
                                        commandTask.TrySetException(new ResponseException(error));
                                    }
                                    else
                                    {
                                        commandTask.TrySetException(new InvalidOperationException("Failed to deserialize error"));
                                    }
                                }
                                else
                                {
                                    // ResponseType is the T given to CommandTask.Create, either
                                    // Response or Response<TResponse>, so the result passes the
                                    // cast inside TaskCompletionSourceWrapper.TrySetResult. The
                                    // shared serializer with ByteArrayConverter is used here.
                                    var response = jObject.ToObject(commandTask.ResponseType, GetJsonSerializer());
                                    if (response == null)
                                    {
                                        commandTask.TrySetException(new InvalidOperationException("Failed to deserialize response"));
                                    }
                                    else
                                    {
                                        commandTask.TrySetResult(response);
                                        commandTask.Unregister();
                                    }
                                }
                            }
                        }
                        else if (header.PayloadType == EVENT_PAYLOAD_TYPE)
                        {
                            // Try to deserialize it
                            var jObject = JObject.Parse(json);

                            string publisher = jObject.Value<string>("Publisher");
                            string topic = jObject.Value<string>("Topic");

                            // The plain publisher:topic key takes precedence; the device-scoped
                            // key is tried only when the plain key is absent.
                            if (!_subscriptions.TryGetValue($"{publisher}:{topic}", out var subscriptionsById))
                            {
                                // check if there's deviceId topic id
                                string deviceId = null;
                                if (jObject.TryGetValue("EventData", out var eventData)
                                    && ((JObject)eventData).TryGetValue("DeviceId", out var deviceIdToken))
                                {
                                    deviceId = deviceIdToken.Value<string>();
                                }

                                _subscriptions.TryGetValue($"{publisher}:{topic}:{deviceId}", out subscriptionsById);
                            }

                            if (subscriptionsById != null)
                            {
                                var subscriptions = subscriptionsById.Values;
                                // Grouping by ResultType deserializes the event once per distinct
                                // result type, and every subscription in a group receives the same
                                // object.
                                foreach (var subGroup in subscriptions.GroupBy(x => x.ResultType))
                                {
                                    var resultType = subGroup.Key;

                                    // Uses Newtonsoft's default serializer rather than
                                    // GetJsonSerializer.
                                    var result = jObject.ToObject(resultType);
                                    if (result == null)
                                    {
                                        _logger.Error("Failed to deserialize event: {Publisher}:{Topic} with payload: {Payload} to type:{ResultType}", publisher, topic, json, resultType);
                                        continue;
                                    }

                                    foreach (var subscription in subGroup)
                                    {
                                        try
                                        {
                                            // The returned task is not awaited, so this catch sees
                                            // only exceptions that the callback throws before
                                            // returning its task.
                                            subscription.Invoke(result);
                                        }
                                        catch (Exception ex)
                                        {
                                            _logger.Error(ex, "An error has occurred while invoking subscription for {Publisher}:{Topic} with payload:{Payload}", publisher, topic, json);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                _logger.Warning("Unknown event: {Publisher}:{Topic} with payload: {Payload}", publisher, topic, json);
                            }

                        }
                        else if (header.PayloadType == COMMAND_PAYLOAD_TYPE)
                        {
                            // Ends the receiver; this is not an OperationCanceledException, so the
                            // outer catch fails all waiting commands and the finally block
                            // disposes the client.
                            throw new InvalidOperationException($"RCSP PROTOCOL ERROR: Command payload type is not expected");
                        }
                        else
                        {
                            _logger.Warning("Unknown payload type: {PayloadType} with payload: {Payload}", header.PayloadType, json);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }

                // Reached only after cancellation, and cancels every command still waiting for a
                // response.
                ClearWaitingCommands(x => x.TrySetCanceled());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An error has occurred on ReceiverWorker thread.");
                ClearWaitingCommands(x => x.TrySetException(ex));
            }
            finally
            {
                // Returns whichever buffer is current, which may be the larger one rented for a
                // big payload.
                ArrayPool<byte>.Shared.Return(buffer);
                Dispose();
            }
        }

        /// <summary>
        /// Removes every queued command in Timestamp order, applies action to settle its task, and
        /// disposes its token registration. The outer loop repeats until the dictionary is empty,
        /// so commands added during a pass are settled too.
        /// </summary>
        private void ClearCommandsToSend(Action<CommandTask> action)
        {
            while (!_commandsToSend.IsEmpty)
            {
                var commandsToSend = _commandsToSend.ToArray();
                foreach (var valuePair in commandsToSend.OrderBy(x => x.Value.Timestamp))
                {
                    if (!_commandsToSend.TryRemove(valuePair.Key, out CommandTask commandTask))
                        continue;

                    action.Invoke(commandTask);
                    commandTask.Unregister();
                }
            }
        }

        /// <summary>
        /// Does the same as ClearCommandsToSend for commands already sent and awaiting a response.
        /// </summary>
        private void ClearWaitingCommands(Action<CommandTask> action)
        {
            while (!_commandsWaitingResponse.IsEmpty)
            {
                var commandsWaitingToResponse = _commandsWaitingResponse.ToArray();
                foreach (var valuePair in commandsWaitingToResponse.OrderBy(x => x.Value.Timestamp))
                {
                    if (!_commandsWaitingResponse.TryRemove(valuePair.Key, out CommandTask commandTask))
                        continue;

                    action.Invoke(commandTask);
                    commandTask.Unregister();
                }
            }
        }

        /// <summary>
        /// Keeps reading until at least minimumBytes have arrived, because one ReadAsync may return
        /// fewer. Example: for an 8-byte minimum delivered as 3 and then 5 bytes, the second read
        /// goes into buffer.Slice(3) and the loop ends at 8. A read of 0 means the stream ended;
        /// with throwOnEndOfStream set, as both callers here pass it, that throws
        /// EndOfStreamException.
        /// </summary>
        private async ValueTask<int> ReadAtLeastAsyncCore(INetworkClient networkClient, Memory<byte> buffer, int minimumBytes, bool throwOnEndOfStream, CancellationToken cancellationToken)
        {
            Debug.Assert(minimumBytes <= buffer.Length);

            int totalRead = 0;
            while (totalRead < minimumBytes)
            {
                int read = await networkClient.ReadAsync(buffer.Slice(totalRead), cancellationToken).ConfigureAwait(false);
                if (read == 0)
                {
                    if (throwOnEndOfStream) throw new EndOfStreamException();
                    return totalRead;
                }
                totalRead += read;
            }

            return totalRead;
        }

        private void ThrowIfDisposed()
        {
            if (IsDisposed) throw new ObjectDisposedException(nameof(CommandServerClient));
        }

        private byte[] CreateDataPacket(Command data) => CreateDataPacket(data, COMMAND_PAYLOAD_TYPE);
        /// <summary>
        /// Builds a packet of Header.Size bytes followed by the UTF-8 JSON of data. Bytes 0 to 3
        /// hold the marker, version, header size and payload type, and bytes 4 to 7 hold the JSON
        /// length from BitConverter in machine byte order. Example: a 100-byte JSON body with an
        /// 8-byte header gives a 108-byte packet whose length field holds 100.
        /// </summary>
        private byte[] CreateDataPacket<T>(T data, byte payloadType)
        {
            var jsonData = JsonConvert.SerializeObject(data);
            var jsonBytes = Encoding.UTF8.GetBytes(jsonData);

            var packet = new byte[Header.Size + jsonBytes.Length];
            packet[0] = HEADER_MARKER;
            packet[1] = VERSION;
            packet[2] = (byte)Header.Size;
            packet[3] = payloadType;
            _logger.Debug("PAYLOAD TO SEND:{Payload}", jsonData);
            Buffer.BlockCopy(BitConverter.GetBytes(jsonBytes.Length), 0, packet, 4, 4); // in bytes, uint
            Buffer.BlockCopy(jsonBytes, 0, packet, Header.Size, jsonBytes.Length);
            return packet;
        }
        /// <summary>
        /// Pins the array so the garbage collector cannot move it while Marshal copies its leading
        /// bytes into a new T, and frees the handle right after.
        /// </summary>
        private static T CastToStruct<T>(byte[] data) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            T result = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();
            return result;
        }

        /// <summary>
        /// The callback runs when the token is cancelled by the caller, the timeout or Dispose. It
        /// cancels the task and removes the command from both dictionaries, whichever stage the
        /// command had reached.
        /// </summary>
        private CommandTask CreateCommandTask<T>(Command command, long timestamp, CancellationToken cancellationToken) => 
            CommandTask.Create<T>(command, timestamp, cancellationToken, commandTask =>
            {
                commandTask.TrySetCanceled();
                _commandsToSend.TryRemove(commandTask.Command.TrackId, out _);
                _commandsWaitingResponse.TryRemove(commandTask.Command.TrackId, out _);
            });



        /// <summary>
        /// Holds one callback for a publisher and its topics. Id is a fresh Guid used as the key in
        /// every per-topic dictionary, and Dispose calls onDispose once per topic so the owner can
        /// remove it.
        /// </summary>
        private class Subscription<TResult> : ISubscription, IDisposable
        {
            private readonly Func<TResult, Task> _callback;
            private readonly Action<Guid, string> _onDispose;
            private readonly List<string> _topics;

            public Guid Id { get; }
            public Type ResultType => typeof(TResult);
            public string Publisher { get; }
            public IEnumerable<string> Topics => _topics;

            public Subscription(string publisher, IEnumerable<string> topics, Func<TResult, Task> callback, Action<Guid, string> onDispose)
            {
                Id = Guid.NewGuid();
                Publisher = publisher ?? throw new ArgumentNullException(nameof(publisher));
                _topics = topics?.ToList() ?? throw new ArgumentNullException(nameof(topics));
                _callback = callback ?? throw new ArgumentNullException(nameof(callback));
                _onDispose = onDispose ?? throw new ArgumentNullException(nameof(onDispose));
            }

            public void Dispose()
            {
                _topics.ForEach(topic => _onDispose.Invoke(Id, topic));
            }

            /// <summary>
            /// ReceiverWorker deserializes into ResultType, which is typeof(TResult), so this cast
            /// holds for the results it passes in.
            /// </summary>
            public Task Invoke(object result)
            {
                return _callback((TResult)result);
            }
        }

        /// <summary>
        /// Pairs a command with the task its caller awaits, its queue timestamp, the type to
        /// deserialize the response into, and the registration of its cancellation callback.
        /// Unregister disposes that registration once the task has been settled by another path.
        /// </summary>
        private class CommandTask
        {
            private readonly TaskCompletionSourceWrapper _taskCompletionSource;
            private readonly CancellationTokenRegistration _cancellationTokenRegistration;

            public static CommandTask Create<T>(Command command, long timestamp, CancellationToken cancellationToken,
                Action<CommandTask> tokenCancelled) =>
                new CommandTask(command, timestamp, typeof(T), TaskCompletionSourceWrapper.Create<T>(), cancellationToken, tokenCancelled);

            public Command Command { get; }
            public Task Task => _taskCompletionSource.Task;
            public long Timestamp { get; }
            public Type ResponseType { get; }

            public void Unregister()
            {
                _cancellationTokenRegistration.Dispose();
            }

            private CommandTask(Command command, long timestamp, Type responseType, TaskCompletionSourceWrapper taskCompletionSource, CancellationToken cancellationToken, Action<CommandTask> tokenCancelled)
            {
                Command = command;
                Timestamp = timestamp;
                ResponseType = responseType;
                _taskCompletionSource = taskCompletionSource;
                // CancellationToken.Register runs the callback at once when the token is already
                // cancelled, so such a command is cancelled before it is queued, and the sender
                // then drops it as completed.
                _cancellationTokenRegistration = cancellationToken.Register(() => tokenCancelled(this));
            }

            internal bool TrySetCanceled() => _taskCompletionSource.TrySetCanceled();

            internal bool TrySetResult(object result) => _taskCompletionSource.TrySetResult(result);

            internal bool TrySetException(Exception exception) => _taskCompletionSource.TrySetException(exception);

            /// <summary>
            /// Hides the generic TaskCompletionSource&lt;T&gt; behind delegates so CommandTask can
            /// hold any response type. TrySetResult casts the object back to T, and Task exposes
            /// the Task&lt;T&gt; that SendCommand recovers with an as cast.
            /// </summary>
            private class TaskCompletionSourceWrapper
            {
                private readonly Func<Task> _getTaskFunc;
                private readonly Func<object, bool> _trySetResultFunc;
                private readonly Func<bool> _trySetCanceledFunc;
                private readonly Func<Exception, bool> _trySetException;

                internal static TaskCompletionSourceWrapper Create<T>()
                {
                    var taskCompletionSource = new TaskCompletionSource<T>();
                    return new TaskCompletionSourceWrapper(() => taskCompletionSource.Task,
                        result => taskCompletionSource.TrySetResult((T)result),
                        () => taskCompletionSource.TrySetCanceled(),
                        exception => taskCompletionSource.TrySetException(exception));
                }

                public Task Task => _getTaskFunc();

                internal bool TrySetCanceled() => _trySetCanceledFunc.Invoke();

                internal bool TrySetResult(object response) => _trySetResultFunc.Invoke(response);

                internal bool TrySetException(Exception exception) => _trySetException.Invoke(exception);

                private TaskCompletionSourceWrapper(Func<Task> getTaskFunc, Func<object, bool> trySetResultFunc, Func<bool> trySetCanceledFunc,
                    Func<Exception, bool> trySetException)
                {
                    _getTaskFunc = getTaskFunc;
                    _trySetResultFunc = trySetResultFunc;
                    _trySetCanceledFunc = trySetCanceledFunc;
                    _trySetException = trySetException;
                }
            }
        }

        /// <summary>
        /// Non-generic view of Subscription&lt;TResult&gt;, which lets subscriptions with different
        /// result types share one dictionary.
        /// </summary>
        private interface ISubscription
        {
            Type ResultType { get; }
            string Publisher { get; }
            IEnumerable<string> Topics { get; }
            Task Invoke(object result);
        }

        /// <summary>
        /// Layout of the fixed packet header as marshalled from the receive buffer. Size comes from
        /// Marshal.SizeOf and is also written into byte 2 of each outgoing packet.
        /// </summary>
        private struct Header
        {
            public byte Marker;
            public byte HeaderVersion;
            public byte HeaderSize;
            public byte PayloadType;
            public uint PayloadSize;

            public static readonly int Size = Marshal.SizeOf(typeof(Header));
        }

        /// <summary>
        /// Created on first use and reused afterwards; it adds ByteArrayConverter to the default
        /// settings and is used for response deserialization.
        /// </summary>
        private static JsonSerializer GetJsonSerializer()
        {
            if (s_jsonSerializer != null) return s_jsonSerializer;

            s_jsonSerializer = JsonSerializer.CreateDefault();
            s_jsonSerializer.Converters.Add(new ByteArrayConverter());
            return s_jsonSerializer;
        }
    }
}
