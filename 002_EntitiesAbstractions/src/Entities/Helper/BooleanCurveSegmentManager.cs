using System.Collections.Generic;
using System.Linq;
using Entities.Animation.AnimXCurves;
using Entities.Animation.Layers;
using EntityTypes;

namespace Entities.Helper {
    /// <summary>Edits a bool curve (keys of 1 and 0, held as steps) as segments where it is on. Edits come back as
    /// operations for the scene to apply; only RemoveDuplicateKeys changes the curve itself.</summary>
    public class BooleanCurveSegmentManager {
        /// <summary>The gap a split leaves between the two halves (ten frames at 100 fps).</summary>
        public static readonly TimeLong SPLIT_GAP = new TimeLong(10, 100d);
        /// <summary>The length of a segment added in a gap.</summary>
        public static readonly TimeLong NEW_SEGMENT_LENGTH = new TimeLong(0.5);
        private static readonly TimeLong ONE_TICK = new TimeLong(1L);

        private readonly FloatCurve _curve;
        private readonly BaseLayer _layer;

        public BooleanCurveSegmentManager(FloatCurve curve, BaseLayer layer) {
            _curve = curve;
            _layer = layer;
        }

        public FloatCurve GetCurve() => _curve;

        /// <summary>Removes keys that repeat the previous key's value or time, so that every key switches the curve.</summary>
        public void RemoveDuplicateKeys() {
            KeyInfo previous = default, current = default;
            for (var i = _curve.keyCount - 1; i > 0; i--) {
                _curve.GetKeyInfo(i, ref current);
                _curve.GetKeyInfo(i - 1, ref previous);
                if (IsOn(previous) == IsOn(current) || previous.time == current.time) _curve.RemoveKey(i);
            }
        }

        public List<BoolCurveSegment> GenerateSegments() {
            GetLimits(out var limitStart, out var limitEnd);
            var segments = new List<BoolCurveSegment>();
            KeyInfo key = default;
            KeyInfo? start = null;
            for (var i = 0; i < _curve.keyCount; i++) {
                _curve.GetKeyInfo(i, ref key);
                if (start == null && IsOn(key)) start = key;
                else if (start != null && !IsOn(key)) {
                    segments.Add(new BoolCurveSegment(start.Value, key));
                    start = null;
                }
            }
            if (start != null) segments.Add(new BoolCurveSegment(start.Value, new KeyInfo { index = -1, time = TimeLong.Max(limitEnd, start.Value.time) }));

            for (var i = 0; i < segments.Count; i++)
                segments[i].SetStartEndLimits(i == 0 ? limitStart : segments[i - 1].segmentRange.end + ONE_TICK,
                    i == segments.Count - 1 ? limitEnd : segments[i + 1].segmentRange.start - ONE_TICK);
            return segments;
        }

        /// <summary>Adds a segment starting at time, in the gap that holds it, as long as the gap allows.</summary>
        public bool AddSegment(out List<EditCurveOperation> operations, TimeLong time) {
            operations = new List<EditCurveOperation>();
            var segments = GenerateSegments();
            if (segments.Any(s => s.segmentRange.Contains(time))) return false;
            GetLimits(out var gapStart, out var gapEnd);
            var next = segments.FirstOrDefault(s => s.segmentRange.start > time);
            if (next != null) gapEnd = next.segmentRange.start - ONE_TICK;
            var end = TimeLong.Min(time + NEW_SEGMENT_LENGTH, gapEnd);
            if (time < gapStart || end <= time) return false;
            operations.Add(EditCurveOperation.AddKey(time, 1f));
            operations.Add(EditCurveOperation.AddKey(end, 0f));
            return true;
        }

        /// <summary>Fills the gap that holds time, joining the segments on either side of it.</summary>
        public bool FillSegment(out List<EditCurveOperation> operations, TimeLong time) {
            operations = new List<EditCurveOperation>();
            var segments = GenerateSegments();
            if (segments.Any(s => s.segmentRange.Contains(time))) return false;
            var previous = segments.LastOrDefault(s => s.segmentRange.end < time);
            var next = segments.FirstOrDefault(s => s.segmentRange.start > time);
            GetLimits(out var limitStart, out _);
            if (previous != null) operations.Add(EditCurveOperation.RemoveKey(previous.endKey.time));
            else operations.Add(EditCurveOperation.AddKey(limitStart, 1f));
            if (next != null) operations.Add(EditCurveOperation.RemoveKey(next.startKey.time));
            return true;
        }

        /// <summary>Splits the segment that holds time into two, leaving <see cref="SPLIT_GAP"/> between them.</summary>
        public bool SplitSegment(out List<EditCurveOperation> operations, TimeLong time) {
            operations = new List<EditCurveOperation>();
            var half = new TimeLong(SPLIT_GAP.ticks / 2);
            var segment = GenerateSegments().FirstOrDefault(s => s.segmentRange.start < time - half && time + half < s.segmentRange.end);
            if (segment == null) return false;
            operations.Add(EditCurveOperation.AddKey(time - half, 0f));
            operations.Add(EditCurveOperation.AddKey(time + half, 1f));
            return true;
        }

        /// <summary>Moves a segment's start, end or both by offset, kept inside its limits and at least a tick long.</summary>
        public void MoveSegment(out List<EditCurveOperation> operations, BoolCurveSegment segment, TimeLong offset, ResizeHandlerSide side) {
            operations = new List<EditCurveOperation>();
            var start = segment.segmentRange.start;
            var end = segment.segmentRange.end;
            var limits = segment.limitRange;
            switch (side) {
                case ResizeHandlerSide.Start:
                    var newStart = Clamp(start + offset, limits.start, end - ONE_TICK);
                    if (newStart != start) operations.Add(EditCurveOperation.MoveKey(start, newStart));
                    break;
                case ResizeHandlerSide.End:
                    var newEnd = Clamp(end + offset, start + ONE_TICK, limits.end);
                    if (segment.endKey.index < 0) operations.Add(EditCurveOperation.AddKey(newEnd, 0f));
                    else if (newEnd != end) operations.Add(EditCurveOperation.MoveKey(end, newEnd));
                    break;
                default:
                    var moved = Clamp(start + offset, limits.start, limits.end - segment.segmentRange.duration) - start;
                    if (moved == TimeLong.zero) break;
                    var moveStart = EditCurveOperation.MoveKey(start, start + moved);
                    var moveEnd = segment.endKey.index < 0 ? EditCurveOperation.AddKey(end + moved, 0f) : EditCurveOperation.MoveKey(end, end + moved);
                    // Move the leading key first, so that a key never lands on the other's time.
                    operations.AddRange(moved > TimeLong.zero ? new[] { moveEnd, moveStart } : new[] { moveStart, moveEnd });
                    break;
            }
        }

        public List<EditCurveOperation> RemoveSegment(BoolCurveSegment segment) {
            var operations = new List<EditCurveOperation> { EditCurveOperation.RemoveKey(segment.startKey.time) };
            if (segment.endKey.index >= 0) operations.Add(EditCurveOperation.RemoveKey(segment.endKey.time));
            return operations;
        }

        private void GetLimits(out TimeLong start, out TimeLong end) {
            if (_layer != null) {
                start = _layer.ToActionTime(_layer.range.start);
                end = _layer.ToActionTime(_layer.range.end);
                return;
            }
            start = _curve.keyCount == 0 ? TimeLong.zero : _curve.GetKeyTime(0);
            end = _curve.keyCount == 0 ? TimeLong.zero : _curve.GetKeyTime(_curve.keyCount - 1);
        }

        private static bool IsOn(KeyInfo key) => key.value >= 0.5f;

        private static TimeLong Clamp(TimeLong value, TimeLong min, TimeLong max) => TimeLong.Max(min, TimeLong.Min(value, max));
    }
}
