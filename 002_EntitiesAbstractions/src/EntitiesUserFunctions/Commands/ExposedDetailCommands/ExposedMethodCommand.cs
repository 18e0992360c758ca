using Entities.Components;
using Entities.ExposedDetails.Methods;
using Entities.Persistence.Serializer;

namespace EntitiesUserFunctions.Commands.ExposedDetailCommands {
    /// <summary>Runs a component method offered in the details panel; undo puts the component's saved fields back
    /// as they were before.</summary>
    public class ExposedMethodCommand : ICommand {
        private readonly BaseExposedMethodContainer _method;
        private string _before;

        public ExposedMethodCommand(BaseExposedMethodContainer method) {
            _method = method;
        }

        public void Do() {
            if (_method.targetObject is EntityComponent component)
                _before = WorldSerializer.SerializeComponent(component);
            _method.Invoke();
        }

        public void Undo() {
            if (_before != null && _method.targetObject is EntityComponent component)
                WorldSerializer.PopulateComponent(_before, component);
        }
    }
}
