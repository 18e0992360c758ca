using System.Linq;
using Entities.Abstractions.Generics;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
using Entities.Components.LiveInput;

namespace Entities.Persistence {
    /// <summary>The animation of a world: its takes, and one live action for each live input device among its entities
    /// (made for the devices there and for each device's entity coming into the world, dropped when it leaves).</summary>
    public class SceneAnimation {
        public EventList<IClipPlayer> sceneAnimationClips { get; }
        public EventList<BaseLiveAction> sceneLiveActions { get; } = new EventList<BaseLiveAction>();

        private readonly World _world;

        public SceneAnimation(World world, EventList<IClipPlayer> clips) {
            _world = world;
            sceneAnimationClips = clips;
            foreach (var root in world.RootEntities) AddLiveActions(root);
            world.onEntityAdded += (s, root) => AddLiveActions(root);
            world.onEntityRemoved += (s, root) => {
                var devices = root.GetHierarchy().SelectMany(e => e.components).ToList();
                foreach (var action in sceneLiveActions.Where(a => devices.Contains(a.GetLiveInputComponent<BaseLiveInputComponent>())).ToList())
                    sceneLiveActions.Remove(action);
            };
        }

        private void AddLiveActions(Entity root) {
            foreach (var device in root.GetHierarchy().SelectMany(e => e.components).OfType<BaseLiveInputComponent>())
                if (sceneLiveActions.All(a => a.GetLiveInputComponent<BaseLiveInputComponent>() != device) && CreateLiveAction(device) is { } action)
                    sceneLiveActions.Add(action);
        }

        /// <summary>Removes a take from the world; the world stops playing it if it was its active take.</summary>
        public bool Remove(IClipPlayer clip) {
            if (_world.activeClip == clip) _world.SetActiveClip(null);
            return sceneAnimationClips.Remove(clip);
        }

        /// <summary>Removes every take.</summary>
        public void Clear() {
            foreach (var clip in sceneAnimationClips.ToList()) Remove(clip);
        }

        private static BaseLiveAction CreateLiveAction(BaseLiveInputComponent device) => device switch {
            SmartglovesComponent glove => new SmartgloveLiveAction(glove),
            FaceCaptureComponent face => new FaceCaptureLiveAction(face),
            CoilProComponent coilPro => new CoilProLiveAction(coilPro),
            BodyCaptureComponent suit => new SmartsuitProLiveAction(suit),
            _ => null,
        };
    }
}
