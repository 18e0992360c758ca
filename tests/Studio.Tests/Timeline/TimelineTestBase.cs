/*
 * Base class for timeline tests. RecordTake opens a scene with a UIScaler and an empty rating
 * panel, plus any views the callback adds before opening. It then creates a person actor and
 * builds a TimeAction with an x-position curve and a foot constraint. That action is wrapped in an
 * ActorClip inside a ClipGroup, which is registered, created and made the active clip, with a tick
 * after each stage. Take, Actor and FootLocks are filled in by RecordTake for derived tests to
 * read. Built fills a component's serialized references with fresh child objects by reflection,
 * and Timeline builds on it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Entities;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Actions;
using Entities.Animation.Layers;
using Entities.Animation.Constraints;
using EntityTypes;
using GarmeDor.models.assets;
using Studio.Scripts.Jalvorix.UI;
using Studio.Tests.Support;
using StudioRuntimes;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.DragResizeBarLogic;
using UnityEngine;
using UnityEngine.UI;

namespace Studio.Tests.Timeline
{
    /// <summary>An open scene with an actor and a two-second take of it with foot locks (none yet), made the active clip.</summary>
    public abstract class TimelineTestBase : SceneTestBase
    {
        /// <summary>
        /// These three fields are null until RecordTake has run.
        /// </summary>
        protected IClipPlayer Take;
        protected Entity Actor;
        protected FootKinematicConstraint FootLocks;

        protected async Task RecordTake(Action beforeOpening = null)
        {
            await OpenScene(() =>
            {
                // The scaler is created with a scale factor of 1; Dispose clears its static
                // instance afterwards.
                View.Create<UIScaler>().scaleFactor.Value = 1f;
                View.Create<Assets.Studio2.Scripts.Views.UserRatingView.UserRatingPanel>(p => Scene.Set(p, "questions", new Assets.Studio2.Scripts.Views.UserRatingView.UserRatingQuestion[0]));
                // Views created here exist before the scene opens, which is why the tests build
                // their panels inside this callback.
                beforeOpening?.Invoke();
            });
            Actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            var action = new TimeAction();
            // The curve is found or added under a path made from the actor's guid and
            // "localPosition.x".
            var x = action.fCurves.GetOrAdd(TimeAction.CurvePath(Actor.guid, "localPosition.x"));
            // Keys go from 0 at time zero to 1 at two seconds, which gives the take its two-second
            // length.
            x.AddKey(TimeLong.zero, 0f);
            x.AddKey(new TimeLong(2.0), 1f);
            // The actor's guid is passed for all three constraint targets.
            FootLocks = new FootKinematicConstraint(Actor.guid, Actor.guid, Actor.guid);
            action.constraints.Add(FootLocks);
            var clip = new ActorClip(Actor.name, Actor.guid);
            clip.AddLayer(new TimeActionInstanceLayer(action, TimeLong.zero, null, "Body") { role = ActorClip.LayerRole.Suit });
            Take = new ClipGroup("Take", new System.Collections.Generic.List<AnimationClip> { clip });
            // The take must be registered with the world and its clip created before it can be
            // made the active clip; the ticks let each stage settle.
            ActiveScene.world.AddClipPlayer(Take);
            await ActiveScene.CreateClip(clip);
            PlayerLoop.Tick();
            ActiveScene.SetActiveClip(Take);
            PlayerLoop.Tick();
        }

        /// <summary>The timeline panel, its zoom scrollbar over a 400-pixel-wide scroll view (200 pixels a second for the take).</summary>
        protected LacsTimelineView Timeline() => Built<LacsTimelineView>(t =>
        {
            // The scroll view is 400 pixels wide. It is handed to the zoom handles controller,
            // which is found with includeInactive set to true so an inactive child is still found.
            var scroll = View.Create<ScrollRect>();
            scroll.viewport = View.Create<RectTransform>();
            scroll.viewport.sizeDelta = new Vector2(400, 100);
            scroll.content = View.Create<RectTransform>();
            Scene.Set(t.GetComponentInChildren<ScrollBarZoomHandlesController>(true), "scrollRectsHorizontal", new[] { scroll });
            // The grid helper is given a material built from a shader looked up by name.
            Scene.Set(t.GetComponentInChildren<TimelineGridDrawHelper>(true), "timelineMaterial", new Material(Shader.Find("Timeline/Grid")));
            foreach (var bar in t.GetComponentsInChildren<LayerBarTransformController>(true))
            {
                Scene.Get<RectTransform>(bar, "barRectTransform").pivot = new Vector2(0, 0.5f); // bars grow rightwards from their start
                // Each bar's right resize handler is marked as the right side.
                Scene.Get<TimelineBarRectResizeHandlerBase>(bar, "rightResizeHandlerBase").type = ResizeType.Right;
            }
        });

        /// <summary>Builds T as the scene's prefab holds it: every serialized reference, and theirs in turn, a fresh object under it.</summary>
        protected T Built<T>(Action<T> wire = null) where T : Component
            => View.Create<T>(c => { Deep(c, 0); wire?.Invoke(c); });

        /// <summary>
        /// Walks every declared instance field from the component's own type up to, but not
        /// including, MonoBehaviour, and keeps only those Unity would serialize. A null GameObject
        /// or Component field gets a new child object with a RectTransform, named after the field.
        /// Prefab fields are parked under an inactive "assets" child. Components found directly
        /// under c, or one level down, are filled in turn with depth plus one. Recursion stops past
        /// depth 6.
        /// </summary>
        static void Deep(Component c, int depth)
        {
            if (depth > 6) return;
            for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Unity serializes public fields and fields marked [SerializeField]; any other
                    // field is left alone.
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    var value = f.GetValue(c);
                    // Fields that c itself could fill, such as one typed as c's own class or a
                    // base of it, are skipped so building does not recurse into copies of itself.
                    if (value == null && (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)) && !f.FieldType.IsInstanceOfType(c))
                    {
                        var child = new GameObject(f.Name, typeof(RectTransform));
                        child.transform.SetParent(c.transform, false);
                        // A name containing "prefab" in any letter case puts the child under an
                        // inactive holder, so the components on it stay inactive.
                        if (f.Name.Contains("prefab", StringComparison.OrdinalIgnoreCase))
                        {
                            var assets = new GameObject("assets", typeof(RectTransform));
                            assets.SetActive(false);
                            assets.transform.SetParent(c.transform, false);
                            child.transform.SetParent(assets.transform, false);
                        }
                        if (f.FieldType == typeof(GameObject))
                        {
                            f.SetValue(c, child);
                            // For a field named "prefabSource", the entry type taken from an
                            // EntryGenericInstancer<T> base is added to the new object and filled
                            // as well.
                            if (f.Name == "prefabSource" && EntryType(c.GetType()) is Type entry) Deep(child.AddComponent(entry), depth + 1);
                            continue;
                        }
                        // For an abstract field type, the first concrete type from the same
                        // assembly that is assignable to it and has no open generic parameters is
                        // used. First throws if there is no such type.
                        var type = f.FieldType.IsAbstract ? f.FieldType.Assembly.GetTypes().First(x => f.FieldType.IsAssignableFrom(x) && !x.IsAbstract && !x.ContainsGenericParameters) : f.FieldType;
                        // GetComponent is tried first because the child already has a
                        // RectTransform. A field typed RectTransform or Transform then takes that
                        // existing component instead of adding a second one.
                        value = child.GetComponent(type) ?? child.AddComponent(type);
                        f.SetValue(c, value);
                    }
                    // Only components sitting under c, either directly or inside the assets
                    // holder, are recursed into. References to objects elsewhere in the scene are
                    // not rebuilt.
                    if (value is Component sub && (sub.transform.parent == c.transform || sub.transform.parent?.parent == c.transform) && sub != c) Deep(sub, depth + 1);
                }
        }

        /// <summary>
        /// Returns T from the first EntryGenericInstancer&lt;T&gt; found while walking the base
        /// types, or null if there is none.
        /// </summary>
        static Type EntryType(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Studio2.Scripts.Models.EntryGenericInstancer<>)) return t.GetGenericArguments()[0];
            return null;
        }

        public override void Dispose()
        {
            // The static scaler instance is cleared so that the next test does not inherit it.
            UIScaler.instance = null;
            base.Dispose();
        }
    }
}
