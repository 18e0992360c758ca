using Entities.ExposedDetails.Methods;

namespace EntitiesUserFunctions.Commands.ExposedDetailCommands {
    public static class ExposedMethodManager {
        /// <summary>The command that runs an exposed method, or null for no method.</summary>
        public static ICommand CreateMethodCommand(BaseExposedMethodContainer method) => method == null ? null : new ExposedMethodCommand(method);
    }
}
