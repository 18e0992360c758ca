using System;
using System.Linq;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Components.Animation;

namespace EntitiesUserFunctions.Commands {
    /// <summary>Adds to a clip a constraint that puts a source's motion on a target (a humanoid retargeting: the target
    /// character follows the source actor), as the library preview adds one: on the clip's first time-action layer (a new
    /// "Retargeting Layer" when it has none), the source as the layer's main target and the target under its entity's name.
    /// Undo takes away what it added (the layer, or else the constraint and the target's reference) and gives the layer back its main target.</summary>
    public class AddConstraintToSelectedEntityCommand : ICommand {
        private readonly BaseClip _clip;
        private readonly Type _type;
        private readonly AnimatableComponent _targetAnimatable, _sourceAnimatable;
        private readonly EntityComponent _targetComponent, _sourceComponent;
        private TimeActionInstanceLayer _layer;
        private HumanoidRetargetingConstraint _constraint;
        private AnimatableComponent _previousMainTarget;
        private string _key;
        private bool _addedLayer, _addedConstraint, _addedKey;

        public AddConstraintToSelectedEntityCommand(BaseClip clip, Type type, AnimatableComponent targetAnimatable, EntityComponent targetComponent,
            AnimatableComponent sourceAnimatable, EntityComponent sourceComponent) {
            if (!typeof(HumanoidRetargetingConstraint).IsAssignableFrom(type))
                throw new ArgumentException($"A {type.Name} has no source and target to set.", nameof(type));
            (_clip, _type, _targetAnimatable, _targetComponent, _sourceAnimatable, _sourceComponent) =
                (clip, type, targetAnimatable, targetComponent, sourceAnimatable, sourceComponent);
        }

        public void Do() {
            _layer = _clip.GetLayers().OfType<TimeActionInstanceLayer>().FirstOrDefault();
            _addedLayer = _layer == null;
            _layer ??= new TimeActionInstanceLayer("Retargeting Layer");
            _previousMainTarget = _layer.mainTarget.component;
            _layer.mainTarget.component = _sourceAnimatable;

            var action = _layer.action;
            _addedKey = action.animatables.Find(t => t.key == _targetAnimatable.entity.name) == null;
            _key = action.AddOrEditReference(_targetAnimatable.entity.name).Key;
            _layer.animatables.Find(t => t.key == _key).target.component = _targetAnimatable;
            _constraint = (HumanoidRetargetingConstraint)action.GetFirstConstraintByType(_type);
            _addedConstraint = _constraint == null;
            _constraint ??= (HumanoidRetargetingConstraint)Activator.CreateInstance(_type);
            action.AddConstraint(_constraint);
            _constraint.SetComponentReference(HumanoidRetargetingConstraint.SOURCE_REFERENCE, _sourceAnimatable.GetPathForComponent(_sourceComponent), BaseLayer.MAIN_TARGET);
            _constraint.SetComponentReference(HumanoidRetargetingConstraint.TARGET_REFERENCE, _targetAnimatable.GetPathForComponent(_targetComponent), _key);

            if (_addedLayer) _clip.AddLayer(_layer);
            else _layer.RequestChange(_layer.range);
        }

        public void Undo() {
            if (_addedLayer) {
                _clip.GetLayers().Remove(_layer);
                return;
            }
            if (_addedConstraint) _layer.action.constraints.Remove(_constraint);
            if (_addedKey) _layer.animatables.RemoveAll(t => t.key == _key);
            _layer.mainTarget.component = _previousMainTarget;
            _layer.RequestChange(_layer.range);
        }
    }
}
