/*
 * Wraps an exposed method for display and execution in a scene; UpdateActiveScene must supply that
 * scene before Execute is called.
 */
using Entities;
using Entities.ExposedDetails.Methods;
using StudioRuntimes;

namespace Studio2.Scripts.Models.Sources
{
	public class ComponentMethod
	{
		private readonly BaseExposedMethodContainer method;
		
		/// <summary>
		/// Shows "Undefined" for a null name, while ToString returns the raw name.
		/// </summary>
		public string Name => name ?? "Undefined";
		private string name;
		private IStudioScene activeScene;

		public ComponentMethod(BaseExposedMethodContainer method)
		{
			this.method = method;
			name = method.name;
		}
		
		public void UpdateActiveScene(IStudioScene studioScene) => activeScene = studioScene;

		public void Execute() => activeScene.ExecuteExposedMethod(method);

		public override string ToString() => name;
	}
}
