/*
 * Immutable pairing of a hint category and its text; GetTypeString turns the category into its
 * description string for display.
 */
using Entities.Extensions;

namespace Studio2.Scripts.Views.LoadingScreenView
{
	public class LoadingScreenHint
	{
		public LoadingScreenHintTypes type { get; private set; }
		public string text { get; private set; }

		public LoadingScreenHint(LoadingScreenHintTypes hintType, string hintText)
		{
			type = hintType;
			text = hintText;
		}

		public string GetTypeString()
		{
			return type.GetDescription();
		}
		
	}
}
