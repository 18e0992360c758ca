/*
 * Stores an action's keyed transform motion as float curves, one per entity channel. KeyTransform
 * samples an entity's local position, rotation and scale into ten curves. Evaluate reads every
 * curve at one time, groups the values by the guid parsed from each path, and writes them back
 * onto the entities it finds in the world. GetKeyRange spans from the earliest first key to the
 * latest last key across all curves.
 */
using Entities.Animation.AnimXCurves;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Entities.Persistence.IWorld;
using Entities.Helper;
using EntityTypes;

namespace Entities.Animation.Actions {
    /// <summary>Recorded or keyed motion: float curves whose paths name an entity and one channel of its transform
    /// ("guid/localPosition.x", "guid/localRotation.w", "guid/localScale.z").</summary>
    public class TimeAction : BaseAction {
        /// <summary>
        /// The index order of these three arrays must match the value order in KeyTransform and the
        /// indexes Evaluate passes to Get.
        /// </summary>
        public static readonly string[] POSITION_CHANNELS = { "localPosition.x", "localPosition.y", "localPosition.z" };
        public static readonly string[] ROTATION_CHANNELS = { "localRotation.x", "localRotation.y", "localRotation.z", "localRotation.w" };
        public static readonly string[] SCALE_CHANNELS = { "localScale.x", "localScale.y", "localScale.z" };

        /// <summary>
        /// Keyed by full curve path; KeyTransform creates linear curves here on demand.
        /// </summary>
        public CurveSet fCurves { get; } = new CurveSet();

        /// <summary>
        /// A Guid formats with hyphens and no braces by default, so Evaluate's Guid.TryParse on the
        /// text before the first slash reads it back.
        /// </summary>
        public static string CurvePath(Guid entityGuid, string channel) => entityGuid + "/" + channel;

        /// <summary>A property curve of one of the action's animatable targets (by its key, e.g. the main target), or null.</summary>
        public FloatCurve GetFCurve(string animatableKey, string propertyPath) =>
            fCurves.TryGetCurve(animatableKey + "/" + propertyPath, out var curve) ? curve : null;

        /// <summary>The time of the first key and of the last key of all curves.</summary>
        public TimeRangeLong GetKeyRange() {
            // Curves with no keys are dropped, since GetKeyTime(0) on them would throw.
            var curves = fCurves.GetAllCurves().Where(c => c.keyCount > 0).ToList();
            // With no keys at all, the range has zero length and starts at zero.
            if (curves.Count == 0) return new TimeRangeLong(TimeLong.zero, TimeLong.zero);
            // Each curve keeps its keys in time order, so index 0 and keyCount - 1 hold its first
            // and last times.
            return new TimeRangeLong(new TimeLong(curves.Min(c => c.GetKeyTime(0).ticks)),
                new TimeLong(curves.Max(c => c.GetKeyTime(c.keyCount - 1).ticks)));
        }

        /// <summary>Adds a key for each transform channel of the entity at the given time.</summary>
        public void KeyTransform(Entity entity, TimeLong time) {
            var t = entity.transform;
            var p = t.localPosition;
            var r = t.localRotation;
            var s = t.localScale;
            // Ten values: position x, y, z, then rotation x, y, z, w, then scale x, y, z, matching
            // the concatenated channel names.
            float[] values = { p.X, p.Y, p.Z, r.X, r.Y, r.Z, r.W, s.X, s.Y, s.Z };
            var channels = POSITION_CHANNELS.Concat(ROTATION_CHANNELS).Concat(SCALE_CHANNELS).ToArray();
            // Keying twice at the same time overwrites the earlier value through FloatCurve.AddKey
            // rather than adding a second key.
            for (var i = 0; i < channels.Length; i++)
                fCurves.GetOrAdd(CurvePath(entity.guid, channels[i])).AddKey(time, values[i]);
        }

        /// <summary>Sets every animated transform of the world to its curves' values at the action's local time.</summary>
        public void Evaluate(TimeLong time, IWorldOfEntities world) {
            // Groups the evaluated values by entity, so each transform is rebuilt once from all of
            // its channels.
            var byEntity = new Dictionary<Guid, Dictionary<string, float>>();
            foreach (FloatCurve curve in fCurves.GetAllCurves()) {
                var slash = curve.path.IndexOf('/');
                // Curves whose path has no slash or no parseable guid prefix are skipped, e.g.
                // "abc/localPosition.x".
                if (slash < 0 || !Guid.TryParse(curve.path.Substring(0, slash), out var guid)) continue;
                if (!byEntity.TryGetValue(guid, out var channels)) byEntity[guid] = channels = new Dictionary<string, float>();
                // The channel name is everything after the first slash; FloatCurve.Evaluate holds
                // the end key's value outside the key range and gives 0 for an empty curve.
                channels[curve.path.Substring(slash + 1)] = curve.Evaluate(time);
            }

            foreach (var pair in byEntity) {
                var entity = world.FindEntity(pair.Key);
                // Entities missing from the world are skipped without error.
                if (entity == null) continue;
                var transform = entity.transform;
                var c = pair.Value;
                // Any single channel present rewrites the whole vector, while absent channels keep
                // their current value, so a curve only on localPosition.y moves y alone.
                if (POSITION_CHANNELS.Any(c.ContainsKey))
                    transform.localPosition = new Vector3(Get(c, 0, POSITION_CHANNELS, transform.localPosition.X),
                        Get(c, 1, POSITION_CHANNELS, transform.localPosition.Y), Get(c, 2, POSITION_CHANNELS, transform.localPosition.Z));
                if (ROTATION_CHANNELS.Any(c.ContainsKey)) {
                    var r = transform.localRotation;
                    var q = new Quaternion(Get(c, 0, ROTATION_CHANNELS, r.X), Get(c, 1, ROTATION_CHANNELS, r.Y),
                        Get(c, 2, ROTATION_CHANNELS, r.Z), Get(c, 3, ROTATION_CHANNELS, r.W));
                    // A mixed or interpolated quaternion is normalized; an all-zero one, e.g.
                    // halfway between (0,0,0,1) and (0,0,0,-1), cannot be normalized and falls
                    // back to identity.
                    transform.localRotation = q.LengthSquared() > 0f ? Quaternion.Normalize(q) : Quaternion.Identity;
                }
                if (SCALE_CHANNELS.Any(c.ContainsKey))
                    transform.localScale = new Vector3(Get(c, 0, SCALE_CHANNELS, transform.localScale.X),
                        Get(c, 1, SCALE_CHANNELS, transform.localScale.Y), Get(c, 2, SCALE_CHANNELS, transform.localScale.Z));
            }
        }

        /// <summary>
        /// Gives the evaluated value of names[index] when that channel was keyed, and otherwise the
        /// transform's current component.
        /// </summary>
        private static float Get(Dictionary<string, float> channels, int index, string[] names, float current) =>
            channels.TryGetValue(names[index], out var value) ? value : current;
    }
}
