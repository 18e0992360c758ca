/*
 * Declares the edits a user can make to a scene: component and exposed-data changes, entity
 * visibility, naming and characterisation, pairing a Newton component with live input devices, and
 * curve and range edits. Every method returns void, so none of them hands back a result.
 * IStudioScene inherits this interface.
 */
using System;
using System.Collections.Generic;
using Entities;
using Entities.Animation;
using Entities.Animation.AnimXCurves;
using Entities.Animation.Actions;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.ExposedDetails;
using Entities.ExposedDetails.DetailContainers;
using Entities.ExposedDetails.Methods;
using Entities.Helper;
using Entities.Helper.Enums;
using EntityTypes;

namespace StudioRuntimes
{
    /// <summary>The user's edits of a scene, each done as an undoable command. (The clip, layer and key edits join
    /// when their EntitiesUserFunctions commands exist.)</summary>
    public interface IStudioSceneCommands
    {
        void AddComponent(Entity entity, Type type);
        void RemoveComponent(EntityComponent component);
        void AddToExposedEventListContainer(ExposedEventListContainer container, object value);
        /// <summary>
        /// Add takes the item as an object, while remove and move take ints, so removing and moving
        /// address items by number rather than by the item itself.
        /// </summary>
        void RemoveFromExposedEventListContainer(ExposedEventListContainer container, int value);
        void MoveInExposedEventListContainer(ExposedEventListContainer container, int fromValue, int toValue);
        void SetExposedProperty(ExposedLeaf container, object value);
        void ExecuteExposedMethod(BaseExposedMethodContainer method);
        void ChangeEntityVisibilityState(AnimatableComponent animatableComponent, EntityVisibilityState entityVisibilityState);
        void ChangeHumanoidMeshVisibilityState(AnimatableComponent animatableComponent, MeshVisibilityState visibilityState);
        void CharacterizeEntity(Entity entity);
        void RenameEntity(Entity entity, string name);
        /// <summary>
        /// Three overloads choose the device by the type of component passed: a generic live input
        /// component, smartgloves or face capture.
        /// </summary>
        void PairNewtonWithInputDevice(NewtonComponent newtonComponent, BaseLiveInputComponent liveInputComponent);
        void PairNewtonWithInputDevice(NewtonComponent newtonComponent, SmartglovesComponent smartglovesComponent);
        void PairNewtonWithInputDevice(NewtonComponent newtonComponent, FaceCaptureComponent faceCaptureComponent);
        /// <summary>
        /// Unpairing is split by input, with one method each for face capture, each glove side and
        /// body capture.
        /// </summary>
        void UnpairNewtonFromFaceCapture(NewtonComponent newtonComponent);
        void UnpairNewtonFromLeftSmartglove(NewtonComponent newtonComponent);
        void UnpairNewtonFromRightSmartglove(NewtonComponent newtonComponent);
        void UnpairNewtonFromBodyCapture(NewtonComponent newtonComponent);
        /// <summary>
        /// Times are TimeLong and ranges TimeRangeLong throughout, so callers convert their values
        /// before calling.
        /// </summary>
        void AddKey(BaseAction parentAction, FloatCurve curve, TimeLong time, float value);
        void EditBoolCurve(BaseAction action, FloatCurve timeCurve, List<EditCurveOperation> operations);
        /// <summary>
        /// PlayRangeChangeCommand takes only the clip. RangeChangeCommand also names a layer, and
        /// TrimLayerCommand narrows that layer to a BaseTimeActionLayer.
        /// </summary>
        void PlayRangeChangeCommand(AnimationClip clip, TimeRangeLong newRange);
        void RangeChangeCommand(AnimationClip clip, BaseLayer layer, TimeRangeLong newRange);
        void TrimLayerCommand(AnimationClip clip, BaseTimeActionLayer layer, TimeRangeLong newTrimmedRange);
    }
}
