using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Entities;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Components;
using Entities.Helper;
using Entities.Persistence;
using EntityTypes;
using EntityTypes.Animation;
using EntityTypes.BlendShapes;
using EntityTypes.Enums;
using Jalvorix.LiveStreamService;
using Jalvorix.Ticker;
using Jalvorix.Timer;
using Serilog;
using Studio.LiveStreamFrames.Structs;

namespace Studio.LiveStreamFrames
{
    /// <summary>
    /// This is for streams that are within Unity
    /// </summary>
    public class StudioFrameStreamer : IStudioLiveStreamer
    {
        /// <summary>
        /// This is the port where Studio Frame Streamer is reachable
        /// </summary>
        public const int DEFAULT_LIVESTREAM_PORT = 14043;

        private const float DEFAULT_LIVESTREAM_RATE = 30f;

        private FrequencyTicker _liveStreamTicker;

        // NOTE: By using a stopwatch timer, this will be paused if the program is stalled (in ms)
        private StopwatchTimer _liveStreamClock;

        /// <summary>
        /// Service that streams frames 
        /// </summary>
        private LiveStreamService _liveStreamService = null;

        private readonly Dictionary<LiveStreamingTarget, IEnumerable<(UdpLiveStreamEndpoint, LiveStreamTarget)>> _activeLiveStreamTargets = new Dictionary<LiveStreamingTarget, IEnumerable<(UdpLiveStreamEndpoint, LiveStreamTarget)>>();

        private readonly object _liveStreamLock = new object();

        /// <summary>
        /// If this is null, it is considered cache had not been initialized.
        /// </summary>
        private LiveStreamCache _liveStreamCache;

        private readonly World _world;
        
        private readonly ILogger _logger;
        
        /// <summary>
        /// This indicates how often the service attempts to broadcast frames to <see cref="LiveStreamEndPoint"/>
        /// </summary>
        private float _liveStreamStreamRate = DEFAULT_LIVESTREAM_RATE;

        /// <summary>
        /// Indicates whether we use <see cref="ActorComponent.isPairedToLiveInput"/>
        /// </summary>
        private bool _liveStreamOnlyPairedLiveInput = false;

        public StudioFrameStreamer(World world, ILogger logger)
        {
            _world = world ?? throw new ArgumentNullException(nameof(world));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Starts the frame streaming service to the stated endpoints (UDP).
        /// </summary>
        /// <param name="endPoints"></param>
        public void StartLiveStreamingTo(LiveStreamingTarget targetApplication, IEnumerable<LiveStreamEndPoint> endPoints)
        {
            if (endPoints == null) throw new ArgumentNullException(nameof(endPoints), "List of endpoints cannot be null");
            // Count() enumerates the sequence, and it is enumerated again below, so it must yield
            // the same endpoints both times.
            if (endPoints.Count() == 0) throw new ArgumentException("List of endpoints cannot be empty", nameof(endPoints));


            lock (_liveStreamLock)
            {
                // Only one registration per target application. A duplicate throws before any
                // socket or service is created.
                if (_activeLiveStreamTargets.ContainsKey(targetApplication)) throw new ArgumentException("You are already streaming to given target application.", nameof(targetApplication));

                // This is needed since service shuts down when targets are empty.
                if (_liveStreamService == null)
                {
                    // The tick period is in whole milliseconds and the cast truncates: 30 Hz gives
                    // 1000/30 = 33.33, so 33 ms; 60 Hz gives 16 ms. Rates above 1000 Hz truncate
                    // to 0 ms.
                    _liveStreamTicker = new FrequencyTicker((long)((1f / _liveStreamStreamRate) * 1000));
                    _liveStreamTicker.Start();

                    _liveStreamClock = new StopwatchTimer();

                    _liveStreamService = new LiveStreamService(_liveStreamTicker, _liveStreamClock);

                    // The cache must exist before the frame options below, since they keep a
                    // reference to it. Filling it now lets the first frames carry data before any
                    // world update arrives.
                    _liveStreamCache = new LiveStreamCache(_world, this);

                    // initialize cache to speed up frame creation
                    _liveStreamCache.UpdateCache();
                    // Keeps the cache in step with the world. Shutdown removes this handler.
                    _world.onWorldUpdated += World_onWorldUpdated;
                }

                // This is needed as socket pool in service is created for each new connection. Create once and store references.
                List<(UdpLiveStreamEndpoint, LiveStreamTarget)> streamTargets = new List<(UdpLiveStreamEndpoint, LiveStreamTarget)>{};

                foreach (var endPoint in endPoints)
                {
                    UdpLiveStreamEndpoint udpEndpoint = new UdpLiveStreamEndpoint(endPoint.GetIPEndPoint());

                    // Each endpoint gets its own frame generator, so two endpoints with the same
                    // format still build frames separately. An unknown format throws here, partway
                    // through the loop.
                    ILiveStreamFrame liveStreamFrame = endPoint.DataFormat switch
                    {
                        // uses older JSON_V3 to make compression easier
                        LiveStreamingDataFormat.JSON_V3_LZ4 => new JSONFrame(new JSONLiveStreamFrameOptions(this, _liveStreamCache, false), compress: true),
                        LiveStreamingDataFormat.JSON_V3 => new JSONFrame(new JSONLiveStreamFrameOptions(this, _liveStreamCache, false)),
                        LiveStreamingDataFormat.VMC => new VMCFrame(new OneVMCActorLiveStreamFrameOptions(_liveStreamCache)),
                        LiveStreamingDataFormat.VRChat => new VRChatFrame(new OneVRChatActorLiveStreamFrameOptions(_liveStreamCache)),
                            
                        LiveStreamingDataFormat.JSON_V4_LZ4 => new JSONFrame(new JSONLiveStreamFrameOptions(this, _liveStreamCache, true), compress: true),
                        LiveStreamingDataFormat.JSON_V4 => new JSONFrame(new JSONLiveStreamFrameOptions(this, _liveStreamCache, true)),

                        _ => throw new NotImplementedException(string.Format("Unknown livestream data format '{0}'", endPoint.DataFormat)),
                    };

                    var target = new LiveStreamTarget(udpEndpoint, liveStreamFrame);

                    // The UDP endpoint is kept next to its target so that stopping can remove the
                    // target and then dispose the socket it used.
                    streamTargets.Add((udpEndpoint, target));
                    
                    // add one frame generator per endpoint which generates frame for given dataformat
                    _liveStreamService.AddTarget(target);
                }

                // Recorded only after every endpoint of this call has been added to the service.
                _activeLiveStreamTargets.Add(targetApplication, streamTargets);
                    
                // We need to start live stream to bind the socket
                _liveStreamService.Start();
            }
        }

        /// <summary>
        /// Updates cache with actor options.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void World_onWorldUpdated(object sender, EventArgs e)
        {
            _liveStreamCache?.UpdateCache();
        }

        /// <summary>
        /// Stops the frame streaming for given target application. If none active, socket is closed.
        /// </summary>
        /// <param name="targetApplication"></param>
        public void StopLiveStreamingTo(LiveStreamingTarget targetApplication)
        {
            lock (_liveStreamLock)
            {
                if (_activeLiveStreamTargets.ContainsKey(targetApplication) == false) throw new ArgumentException("You are not streaming to given target application.", nameof(targetApplication));

                foreach (var target in _activeLiveStreamTargets[targetApplication])
                {
                    // Remove the target from the service first so no frame is sent on a client
                    // that is already disposed.
                    _liveStreamService.RemoveTarget(target.Item2);
                    target.Item1.Dispose();
                }

                _activeLiveStreamTargets.Remove(targetApplication);

                // Removing the last application shuts the whole service down, ticker and cache
                // included; the next start builds them again.
                if (_activeLiveStreamTargets.Count == 0) ShutdownLiveStreamingService();
            }
        }

        /// <summary>
        /// Closes down live streaming forcibly without service consumers (e.g. Unity) expecting to be stopped.
        /// Closes UDP socket for live streaming. Cleans references.
        /// </summary>
        public void ShutdownLiveStreamingService()
        {
            lock (_liveStreamLock)
            {
                // Safe to call repeatedly; a second call finds the service null and returns.
                if (_liveStreamService == null) return;

                // Unsubscribe before dropping the cache. An event raised afterwards still hits a
                // null cache through the null-conditional call and does nothing.
                _world.onWorldUpdated -= World_onWorldUpdated;

                // The service is stopped before the ticker and the UDP endpoints it uses are
                // disposed.
                _liveStreamService.Stop();
                _liveStreamService = null;

                _liveStreamClock = null;

                _liveStreamTicker?.Dispose();
                _liveStreamTicker = null;

                // Frame options created earlier keep this old cache. A later start creates a new
                // cache and new frames.
                _liveStreamCache = null;

                // These were created for livestream service so dispose udp endpoints at this point
                foreach (var registration in _activeLiveStreamTargets.Values)
                {
                    foreach (var endpoint in registration)
                    {
                        endpoint.Item1.Dispose();
                    }
                }
                _activeLiveStreamTargets.Clear();
            }
        }

        /// <summary>
        /// Sets the maximum framerate (not FPS) that service should operate in. Maximum rate is about 60Hz due to .NET core and Windows clock accuracy.
        /// </summary>
        /// <param name="fps"></param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public void SetLiveStreamStreamFramerate(float fps)
        {
            if (fps <= 0) throw new ArgumentOutOfRangeException(nameof(fps), "FPS value must be positive");

            lock (_liveStreamLock)
            {
                _liveStreamStreamRate = fps;
                // Same conversion as at start-up. When no service is running the ticker is null,
                // so only the rate is stored and the next start uses it.
                _liveStreamTicker?.UpdateFrequency((long)((1f / _liveStreamStreamRate) * 1000));
            }
        }

        public float GetLiveStreamFramerate() => _liveStreamStreamRate;


        /// <summary>
        /// Read only when the cache is rebuilt, so a change shows up after the next world update or
        /// start, not at once.
        /// </summary>
        public void SetLiveStreamOnlyPairedLiveInput(bool state)
        {
            _liveStreamOnlyPairedLiveInput = state;   
        }

        public bool GetLiveStreamOnlyPairedLiveInput() => _liveStreamOnlyPairedLiveInput;

        public ExposedEntityOptions GetLiveStreamExposedEntityOptions()
        {
            return new ExposedEntityOptions()            
            {
                IncludeLiveInputOnly = _liveStreamOnlyPairedLiveInput,
                IncludeVisibleOnly = true
            };
        }

		/// <summary>
		/// Static options cache. They are related to actors that may exist at the moment.
		/// </summary>
		private sealed class LiveStreamCache
		{
			private readonly World _world;

            private readonly StudioFrameStreamer _studioFrameStreamer;

			private Dictionary<Entity, ActorOptions> _actorOptions = new Dictionary<Entity, ActorOptions>();

			private Dictionary<Entity, VRChatActorOptions> _vrchatActorOptions = new Dictionary<Entity, VRChatActorOptions>();

			private Dictionary<Entity, VMCActorOptions> _vmcActorOptions = new Dictionary<Entity, VMCActorOptions>();

			private Dictionary<Entity, NewtonOptions> _newtonOptions = new Dictionary<Entity, NewtonOptions>();

			private Dictionary<Entity, CharacterOptions> _characterOptions = new Dictionary<Entity, CharacterOptions>();

			public LiveStreamCache(World world, StudioFrameStreamer studioFrameStreamer)
			{
				_world = world ?? throw new ArgumentNullException(nameof(world));
				_studioFrameStreamer = studioFrameStreamer ?? throw new ArgumentNullException(nameof(studioFrameStreamer));
			}

			/// <summary>
			/// Builds into fresh dictionaries and then swaps references, so frame generators
			/// reading through the GetCached methods see either the previous or the new dictionary,
			/// never one being filled. The five swaps are separate, so for a moment the categories
			/// can come from different builds.
			/// </summary>
			public void UpdateCache()
			{
				Dictionary<Entity, ActorOptions> tempActorOptions = new Dictionary<Entity, ActorOptions>();
				Dictionary<Entity, VRChatActorOptions> tempVrchatActorOptions = new Dictionary<Entity, VRChatActorOptions>();
				Dictionary<Entity, VMCActorOptions> tempVmcActorOptions = new Dictionary<Entity, VMCActorOptions>();
				Dictionary<Entity, NewtonOptions> tempNewtonOptions = new Dictionary<Entity, NewtonOptions>();
				Dictionary<Entity, CharacterOptions> tempCharacterOptions = new Dictionary<Entity, CharacterOptions>();

                ExposedEntityOptions options = new ExposedEntityOptions() 
                { 
                    IncludeLiveInputOnly = _studioFrameStreamer._liveStreamOnlyPairedLiveInput,
                    IncludeVisibleOnly = true
                };

                // Dictionary.Add throws on a duplicate key, so each exposed entity must appear
                // only once in this sequence.
                foreach (var entity in ExposedEntityHelper.GetCurrentExposedEntities(_world, options))
                {
                    // Store caches based on what the actor type is (e.g for VMC, VRChat streaming)
					EntityType entityType = EntityTypeHelper.GetEntityType(entity);

                    switch (entityType)
					{
						// Actors feed the actor, VRChat, VMC and newton caches; characters feed
						// the character, VRChat and VMC caches. Any other entity type is not
						// streamed.
						case EntityType.Actor:
							tempActorOptions.Add(entity, ProcessActorEntity(entity));
							tempVrchatActorOptions.Add(entity, ProcessVRChatActorEntity(entity));
							tempVmcActorOptions.Add(entity, ProcessVMCActorEntity(entity));
							tempNewtonOptions.Add(entity, ProcessNewtonEntity(entity));
							break;
						case EntityType.Character:
							tempCharacterOptions.Add(entity, ProcessCharacterEntity(entity));
							tempVrchatActorOptions.Add(entity, ProcessVRChatActorEntity(entity));
							tempVmcActorOptions.Add(entity, ProcessVMCActorEntity(entity));
							break;
						default:
							break;
					}
                }

                // Swap caches as close to each other as possible. This is not perfect because these are iterated out-of-sync.
                _actorOptions = tempActorOptions;
				_vrchatActorOptions = tempVrchatActorOptions;
				_vmcActorOptions = tempVmcActorOptions;
				_newtonOptions = tempNewtonOptions;
				_characterOptions = tempCharacterOptions;
			}

			private ActorOptions ProcessActorEntity(Entity entity)
			{
				var newton = entity.GetComponent<NewtonComponent>();

                bool isRecording = false;
                bool isPlayingSeekingNonRest = false;
				bool isPlayingSeekingRest = false;
                bool isStreaming = false;

                // With no active clip the flags come from the paired status. With an active clip
                // that does not contain this entity, all four flags stay false.
                if (_world.TryGetActiveClip(out IClipPlayer clipPlayer) == false) (isRecording, isPlayingSeekingNonRest, isPlayingSeekingRest, isStreaming) = newton.GetPairedStatus(false);
                else if (clipPlayer.IsEntityWithGuidInClip(newton.guid, out AnimationClip playableClip))
				{
					if (playableClip is ActorClip actorClip) (isRecording, isPlayingSeekingNonRest, isPlayingSeekingRest, isStreaming) = actorClip.HasLayers();
					else if (playableClip is CharacterClip characterClip) isRecording = true; // Live streaming from dataclient (no layer selection)
				}

                var blendshapes = new Dictionary<string, float>();

                ActorOptions options = new ActorOptions(entity.name, newton.humanoidComponent, blendshapes)
				{
					ActorFrameMeta = new ActorFrameMetaData(isRecording, isPlayingSeekingNonRest, isPlayingSeekingRest, isStreaming),
					Color = newton.actorProfileComponent.color,
					ActorFrameDimensions = new ActorFrameDimensions(newton.actorProfileComponent.totalHeight, newton.actorProfileComponent.LegLength())
				};

                // Only required if we have blendshapes..
                if (isStreaming) PopulateBlendshapes(blendshapes, entity);

                return options;
			}

			private VRChatActorOptions ProcessVRChatActorEntity(Entity entity)
			{
				return new VRChatActorOptions(entity.GetComponent<HumanoidComponent>());
			}

			private VMCActorOptions ProcessVMCActorEntity(Entity entity)
			{
				Dictionary<string, float> blendshapes = new Dictionary<string, float>();

				PopulateBlendshapes(blendshapes, entity);

				return new VMCActorOptions(entity.root, entity.GetComponent<HumanoidComponent>(), blendshapes);
			}

			private NewtonOptions ProcessNewtonEntity(Entity entity)
			{
				var newton = entity.GetComponent<NewtonComponent>();

                bool isRecording = false;
                bool isPlayingSeekingNonRest = false;
                bool isPlayingSeekingRest = false;
                bool isStreaming = false;

                if (_world.TryGetActiveClip(out IClipPlayer clipPlayer) == false) (isRecording, isPlayingSeekingNonRest, isPlayingSeekingRest, isStreaming) = newton.GetPairedStatus(false);
                else if (clipPlayer.IsEntityWithGuidInClip(newton.guid, out AnimationClip playableClip))
                {
                    if (playableClip is ActorClip actorClip) (isRecording, isPlayingSeekingNonRest, isPlayingSeekingRest, isStreaming) = actorClip.HasLayers();
                    else if (playableClip is CharacterClip characterClip) isRecording = true; // Live streaming from dataclient (no layer selection)
                }

                var blendshapes = new Dictionary<string, float>();

                NewtonOptions options = new NewtonOptions(entity.name, newton, blendshapes)
				{
					ActorFrameMeta = new ActorFrameMetaData(isRecording, isPlayingSeekingNonRest, isPlayingSeekingRest, isStreaming),
					Color = newton.actorProfileComponent.color,
					ActorFrameDimensions = new ActorFrameDimensions(newton.actorProfileComponent.totalHeight, newton.actorProfileComponent.LegLength())
				};

                // Only required if we have blendshapes..
                if (isStreaming) PopulateBlendshapes(blendshapes, entity);

                return options;
			}
			
			private CharacterOptions ProcessCharacterEntity(Entity entity)
			{
				var humanoid = entity.GetComponent<HumanoidComponent>();

				// NOTE: This is copied from /animation/update
				List<Entity> jointsToGather = InitializeJoints(humanoid);

				var blendshapes = new Dictionary<string, float>();

				PopulateBlendshapes(blendshapes, entity);

				var options = new CharacterOptions(entity.name, jointsToGather.ToArray(), blendshapes);

				return options;
			}

			/// <summary>
			/// This function collects all bone bindings from the hierarchy
			/// </summary>
			private List<Entity> InitializeJoints(HumanoidComponent humanoid)
			{
				List<Entity> jointsToGather = new List<Entity>();

				Entity root = humanoid.GetBoneEntity(HumanBodyBone.Root);

				// Without a root bone the joint list is empty and the character is sent with no
				// joints.
				if(root == null) return jointsToGather;

				// A set, so an entity bound to several bones is looked up once.
				HashSet<Guid> bindings = new HashSet<Guid>();

				// Walks every bone index from 0 to 68 and collects the entities bound to them.
				for (int i = 0; i < 69; i++)
				{
					// there are empty bone bindings per spec
					Entity entity = humanoid.GetBoneEntity((HumanBodyBone)i);
					if(entity == null) continue;
					bindings.Add(entity.guid);
				}

				// While iterating hierarchy, add bone bindings that are found to the list of joints.
				AddJointsRecursively(jointsToGather, bindings, root);
				
				return jointsToGather;
			}

			/// <summary>
			/// Iterates given entity hierarchy
			/// </summary>
			/// <returns>True if joints list has given entity anywhere in list. False otherwise.</returns>
			private bool AddJointsRecursively(List<Entity> joints, HashSet<Guid> lookup, Entity entity)
			{
				bool found = false;

				// joints that are found should only have entities that have humanoid bone bindings or parents in them. Do not add others.
				if (lookup.Contains(entity.guid))
				{
					joints.Add(entity);
					found = true;
				}
				for (int i = 0; i < entity.childCount; i++)
				{
					// The recursive call is the left operand so it runs for every child even after
					// found is true. Swapping the operands would skip the remaining subtrees once
					// one joint is found.
					if (AddJointsRecursively(joints, lookup, entity.GetChild(i)) && found == false)
					{
						joints.Add(entity);
						found = true;
					}
				}
				return found;
			}

            private void PopulateBlendshapes(Dictionary<string, float> blendshapes, Entity entity)
			{
				// Find all receivers/mesh components
				MeshBaseComponent[] meshComponents = entity.GetComponentsInChildren<MeshBaseComponent>();

				// Copy blendshape channel names and values to dictionary
				foreach (MeshBaseComponent mesh in meshComponents)
				{
					// A mesh is skipped when it has no blendshapes or its first blendshape has no
					// channels.
					if (mesh.blendshapes.Length == 0 || mesh.blendshapes[0].numberOfChannels == 0) continue;

					for (int i = 0; i < mesh.blendshapes.Length; i++)
					{
						Blendshape shape = mesh.blendshapes[i];

						for (int j = 0; j < shape.numberOfChannels; j++)
						{
							// Channel names are keys across all meshes of the entity, so a later
							// mesh with the same channel name overwrites the earlier value.
							blendshapes[shape.GetChannelName(j)] = shape.GetChannelDeformValue(j);
						}
					}
				}
			}

			internal IEnumerable<ActorOptions> GetCachedActors() => _actorOptions.Values;
			internal IEnumerable<VRChatActorOptions> GetCachedVRChatActors() => _vrchatActorOptions.Values;
			internal IEnumerable<VMCActorOptions> GetCachedVMCActors() => _vmcActorOptions.Values;
			internal IEnumerable<NewtonOptions> GetCachedNewtons() => _newtonOptions.Values;
			internal IEnumerable<CharacterOptions> GetCachedCharacters() => _characterOptions.Values;
		}

		/// <summary>
		/// Frame options that are based on StudioFrameStreamer options and LiveStreamCache.
		/// </summary>
		private sealed class JSONLiveStreamFrameOptions : IJSONLiveStreamOptions
		{
			private readonly StudioFrameStreamer _studioFrameStreamer;

			private readonly LiveStreamCache _liveStreamCache;

			private readonly bool _useNewtonSkeleton;

			public JSONLiveStreamFrameOptions(StudioFrameStreamer studioFrameStreamer, LiveStreamCache livestreamCache, bool useNewtonSkeleton = false)
			{
				_studioFrameStreamer = studioFrameStreamer ?? throw new ArgumentNullException(nameof(studioFrameStreamer));
				_liveStreamCache = livestreamCache ?? throw new ArgumentNullException(nameof(livestreamCache));
				_useNewtonSkeleton = useNewtonSkeleton;
			}

			/// <summary>
			/// V4 formats stream newton options and V3 formats stream actor options; the other list
			/// is always empty. Characters are streamed in both.
			/// </summary>
			public IEnumerable<ActorOptions> GetActorsToStream() => _useNewtonSkeleton ? Enumerable.Empty<ActorOptions>() : _liveStreamCache.GetCachedActors();
			public IEnumerable<NewtonOptions> GetNewtonsToStream() => _useNewtonSkeleton ? _liveStreamCache.GetCachedNewtons() : Enumerable.Empty<NewtonOptions>();

			public IEnumerable<CharacterOptions> GetCharactersToStream() => _liveStreamCache.GetCachedCharacters();

			/// <summary>
			/// Reads the current rate on every call, so a rate change reaches frames that already
			/// exist.
			/// </summary>
			public float GetExpectedStreamFPS() => _studioFrameStreamer._liveStreamStreamRate;
		}

		/// <summary>
		/// Frame options that are based on StudioFrameStreamer options and LiveStreamCache. First actor is only returned to collect meta data
		/// </summary>
		private sealed class OneVMCActorLiveStreamFrameOptions : IVMCFrameOptions
		{
			private readonly LiveStreamCache _liveStreamCache;

			public OneVMCActorLiveStreamFrameOptions(LiveStreamCache livestreamCache) => _liveStreamCache = livestreamCache;

			/// <summary>
			/// Null when no VMC actor is cached.
			/// </summary>
			public VMCActorOptions GetActor() => _liveStreamCache.GetCachedVMCActors().FirstOrDefault();
		}


		/// <summary>
		/// Frame options that are based on StudioFrameStreamer options and LiveStreamCache.
		/// </summary>
		private sealed class OneVRChatActorLiveStreamFrameOptions : IVRChatFrameOptions
		{
			private readonly LiveStreamCache _liveStreamCache;

			public OneVRChatActorLiveStreamFrameOptions(LiveStreamCache livestreamCache) => _liveStreamCache = livestreamCache;

            /// <summary>
            /// Null when no VRChat actor is cached.
            /// </summary>
            public VRChatActorOptions GetActor() => _liveStreamCache.GetCachedVRChatActors().FirstOrDefault();
		}

        /// <summary>
        /// This is used with service
        /// </summary>
        private sealed class UdpLiveStreamEndpoint : ILiveStreamEndpoint, IDisposable
        {
            private readonly UdpClient _udpTransport;

            private readonly IPEndPoint _endPoint;

            public UdpLiveStreamEndpoint(IPEndPoint endPoint)
            {
                // The client is never connected, so each Send names the destination, and the first
                // send binds a local port.
                _udpTransport = new UdpClient();
                _endPoint = endPoint ?? throw new System.ArgumentNullException(nameof(endPoint));
            }

            public void Dispose() => _udpTransport.Dispose();

            public void Send(byte[] bytes) => _udpTransport.Send(bytes, bytes.Length, _endPoint);
        }
    }
}
