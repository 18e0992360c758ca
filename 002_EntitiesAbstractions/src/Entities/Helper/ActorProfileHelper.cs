/*
 * Turns an actor's height into its other body measurements by fixed shares and builds a T-pose
 * skeleton from them. A dimension's default, limits and automatic value are all its share times
 * some height: the default, the minimum or maximum, or the entered one. Holders of
 * IHaveActorDimensions can clear every dimension except height so the rest follow it, or reset to
 * the default height. GetTPoseBonePositions lays bones out in metres, and s_TPoseBoneParents links
 * those same bones into a tree under Root.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using EntityTypes.Animation;

namespace Entities.Helper {
    /// <summary>Actor measurements: their defaults as proportions of the height, their limits, and the T-pose
    /// skeleton they give.</summary>
    public static class ActorProfileHelper {
        /// <summary>
        /// Heights are in metres. The minimum and maximum bound every dimension through its share,
        /// and the default is what unentered dimensions scale from.
        /// </summary>
        public const float DEFAULT_HEIGHT = 1.8f;
        public const float MINIMUM_HEIGHT = 1.0f;
        public const float MAXIMUM_HEIGHT = 2.5f;

        /// <summary>Each dimension as a share of the total height (anthropometric averages).</summary>
        private static readonly Dictionary<ActorDimension, float> s_proportions = new() {
            { ActorDimension.TotalHeight, 1f },
            { ActorDimension.ShoulderHeight, 0.818f },
            { ActorDimension.ArmSpan, 1f },
            { ActorDimension.HipHeight, 0.53f },
            { ActorDimension.HipWidth, 0.191f },
            { ActorDimension.KneeHeight, 0.285f },
            { ActorDimension.AnkleHeight, 0.039f },
            { ActorDimension.ShoulderWidth, 0.259f },
            { ActorDimension.FootLength, 0.152f },
        };

        /// <summary>
        /// Holds one entry per dimension in enum order, each with a display label; only the height
        /// entry passes true for the flag.
        /// </summary>
        public static readonly ActorProfileMeasurement[] s_UserConfigurableProfileDimensions = {
            new(ActorDimension.TotalHeight, "Height", true),
            new(ActorDimension.ShoulderHeight, "Shoulder height", false),
            new(ActorDimension.ArmSpan, "Arm span", false),
            new(ActorDimension.HipHeight, "Hip height", false),
            new(ActorDimension.HipWidth, "Hip width", false),
            new(ActorDimension.KneeHeight, "Knee height", false),
            new(ActorDimension.AnkleHeight, "Ankle height", false),
            new(ActorDimension.ShoulderWidth, "Shoulder width", false),
            new(ActorDimension.FootLength, "Foot length", false),
        };

        /// <summary>A dimension derived from a height.</summary>
        public static float GetValueForHeight(ActorDimension dimension, float totalHeight) => s_proportions[dimension] * totalHeight;

        /// <summary>The default of a dimension, for the default height or (not fromDefaultHeight) the proportion alone.</summary>
        public static float GetDefaultValue(ActorDimension dimension, bool fromDefaultHeight) =>
            fromDefaultHeight ? GetValueForHeight(dimension, DEFAULT_HEIGHT) : s_proportions[dimension];

        /// <summary>A dimension may range from its share of the minimum height to its share of the maximum one.</summary>
        public static void GetMinimumMaximum(ActorDimension dimension, out float minimum, out float maximum) {
            // Both bounds scale by the same share: ShoulderHeight ranges from 0.818 × 1.0 = 0.818
            // to 0.818 × 2.5 = 2.045. The proportion lookup would throw for a dimension missing
            // from the table, but the table holds all nine.
            minimum = GetValueForHeight(dimension, MINIMUM_HEIGHT);
            maximum = GetValueForHeight(dimension, MAXIMUM_HEIGHT);
        }

        /// <summary>An entered dimension, or else its share of the entered (or default) height.</summary>
        public static float GetDimensionValue(IReadOnlyDictionary<ActorDimension, float> entered, ActorDimension dimension, out bool isAutoset) {
            // isAutoset is true exactly when this dimension has no entry, and an entered value is
            // returned as it is, with no range check.
            isAutoset = !entered.TryGetValue(dimension, out var value);
            if (!isAutoset)
                return value;
            // Entered {TotalHeight: 2.0} gives KneeHeight 0.285 × 2.0 = 0.57, marked autoset; an
            // empty map gives 0.285 × 1.8 = 0.513.
            var height = entered.TryGetValue(ActorDimension.TotalHeight, out var h) ? h : DEFAULT_HEIGHT;
            return GetValueForHeight(dimension, height);
        }

        /// <summary>Keeps the entered height and clears every other entered dimension, so they follow the height.</summary>
        public static void AutoScaleDimensions(IHaveActorDimensions dimensions) {
            // Walks the proportion table's keys, so each of the other eight dimensions is cleared.
            foreach (var dimension in s_proportions.Keys)
                if (dimension != ActorDimension.TotalHeight)
                    dimensions.ClearDimension(dimension);
        }

        public static void ResetDimensionsToDefault(IHaveActorDimensions dimensions) {
            // Clearing leaves the height alone, so it is set explicitly next, and the rest then
            // derive from 1.8.
            AutoScaleDimensions(dimensions);
            dimensions.SetDimension(ActorDimension.TotalHeight, DEFAULT_HEIGHT);
        }

        /// <summary>The world positions of the main bones of a T-pose built from the measurements:
        /// Y up, the actor facing +Z, its left towards +X, feet on the floor at the origin.</summary>
        public static Dictionary<HumanBodyBone, Vector3> GetTPoseBonePositions(IHaveActorDimensions d) {
            float V(ActorDimension dim) => d.GetDimensionValue(dim, out _);
            var height = V(ActorDimension.TotalHeight);
            var shoulderY = V(ActorDimension.ShoulderHeight);
            var hipY = V(ActorDimension.HipHeight);
            var halfHip = V(ActorDimension.HipWidth) / 2f;
            var kneeY = V(ActorDimension.KneeHeight);
            var ankleY = V(ActorDimension.AnkleHeight);
            var halfShoulder = V(ActorDimension.ShoulderWidth) / 2f;
            var halfSpan = V(ActorDimension.ArmSpan) / 2f;
            var footLength = V(ActorDimension.FootLength);
            // Hand length is not a configurable dimension, so it is a fixed share of the height:
            // 0.108 × 1.8 = 0.1944.
            var handLength = 0.108f * height;
            // This is what remains of half the span after the shoulder and the hand: with the
            // defaults, 0.9 − 0.2331 − 0.1944 = 0.4725. The 0.01 floor keeps it positive when the
            // span is small against the width.
            var armLength = Math.Max(halfSpan - halfShoulder - handLength, 0.01f);
            // With the defaults the torso is 1.4724 − 0.954 = 0.5184, which puts the spine (at
            // 30%) at 1.1095 and the chest (at 65%) at 1.2870.
            var torso = shoulderY - hipY;
            // The neck and head sit 25% and 45% up the gap from the shoulder to the top of the
            // head. With the defaults that gap is 0.3276, giving a neck at 1.5543 and a head at
            // 1.6198.
            var p = new Dictionary<HumanBodyBone, Vector3> {
                { HumanBodyBone.Root, Vector3.Zero },
                { HumanBodyBone.Hips, new Vector3(0, hipY, 0) },
                { HumanBodyBone.Spine, new Vector3(0, hipY + torso * 0.3f, 0) },
                { HumanBodyBone.Chest, new Vector3(0, hipY + torso * 0.65f, 0) },
                { HumanBodyBone.NeckLow, new Vector3(0, shoulderY, 0) },
                { HumanBodyBone.Neck, new Vector3(0, shoulderY + (height - shoulderY) * 0.25f, 0) },
                { HumanBodyBone.Head, new Vector3(0, shoulderY + (height - shoulderY) * 0.45f, 0) },
                { HumanBodyBone.HeadTop, new Vector3(0, height, 0) },
            };
            // A side of +1 builds the left limbs on +X, and −1 mirrors the same positions to the
            // right.
            foreach (var side in new[] { 1f, -1f }) {
                var left = side > 0;
                p[left ? HumanBodyBone.LeftUpperLeg : HumanBodyBone.RightUpperLeg] = new Vector3(side * halfHip, hipY, 0);
                p[left ? HumanBodyBone.LeftLowerLeg : HumanBodyBone.RightLowerLeg] = new Vector3(side * halfHip, kneeY, 0);
                p[left ? HumanBodyBone.LeftFoot : HumanBodyBone.RightFoot] = new Vector3(side * halfHip, ankleY, 0);
                // The toes rest on the floor, forward along +Z by three quarters of the foot
                // length: 0.75 × 0.2736 = 0.2052 by default.
                p[left ? HumanBodyBone.LeftToes : HumanBodyBone.RightToes] = new Vector3(side * halfHip, 0, footLength * 0.75f);
                // The shoulder joint sits 30% of the way out to the upper arm, which starts at
                // half the shoulder width.
                p[left ? HumanBodyBone.LeftShoulder : HumanBodyBone.RightShoulder] = new Vector3(side * halfShoulder * 0.3f, shoulderY, 0);
                p[left ? HumanBodyBone.LeftUpperArm : HumanBodyBone.RightUpperArm] = new Vector3(side * halfShoulder, shoulderY, 0);
                // The elbow lies 55% along the arm: 0.2331 + 0.55 × 0.4725 ≈ 0.493 by default.
                p[left ? HumanBodyBone.LeftLowerArm : HumanBodyBone.RightLowerArm] = new Vector3(side * (halfShoulder + armLength * 0.55f), shoulderY, 0);
                // The wrist sits one hand length short of half the span (0.9 − 0.1944 = 0.7056 by
                // default), so the hand reaches the span's end.
                p[left ? HumanBodyBone.LeftHand : HumanBodyBone.RightHand] = new Vector3(side * (halfSpan - handLength), shoulderY, 0);
            }
            // Holds 24 bones, Root plus every bone keyed in s_TPoseBoneParents, so each position
            // has a parent there.
            return p;
        }

        /// <summary>The parent of each T-pose bone (Root has none).</summary>
        public static readonly Dictionary<HumanBodyBone, HumanBodyBone> s_TPoseBoneParents = new() {
            { HumanBodyBone.Hips, HumanBodyBone.Root },
            { HumanBodyBone.Spine, HumanBodyBone.Hips },
            { HumanBodyBone.Chest, HumanBodyBone.Spine },
            { HumanBodyBone.NeckLow, HumanBodyBone.Chest },
            { HumanBodyBone.Neck, HumanBodyBone.NeckLow },
            { HumanBodyBone.Head, HumanBodyBone.Neck },
            { HumanBodyBone.HeadTop, HumanBodyBone.Head },
            { HumanBodyBone.LeftUpperLeg, HumanBodyBone.Hips },
            { HumanBodyBone.LeftLowerLeg, HumanBodyBone.LeftUpperLeg },
            { HumanBodyBone.LeftFoot, HumanBodyBone.LeftLowerLeg },
            { HumanBodyBone.LeftToes, HumanBodyBone.LeftFoot },
            { HumanBodyBone.RightUpperLeg, HumanBodyBone.Hips },
            { HumanBodyBone.RightLowerLeg, HumanBodyBone.RightUpperLeg },
            { HumanBodyBone.RightFoot, HumanBodyBone.RightLowerLeg },
            { HumanBodyBone.RightToes, HumanBodyBone.RightFoot },
            { HumanBodyBone.LeftShoulder, HumanBodyBone.Chest },
            { HumanBodyBone.LeftUpperArm, HumanBodyBone.LeftShoulder },
            { HumanBodyBone.LeftLowerArm, HumanBodyBone.LeftUpperArm },
            { HumanBodyBone.LeftHand, HumanBodyBone.LeftLowerArm },
            { HumanBodyBone.RightShoulder, HumanBodyBone.Chest },
            { HumanBodyBone.RightUpperArm, HumanBodyBone.RightShoulder },
            { HumanBodyBone.RightLowerArm, HumanBodyBone.RightUpperArm },
            { HumanBodyBone.RightHand, HumanBodyBone.RightLowerArm },
        };
    }
}
