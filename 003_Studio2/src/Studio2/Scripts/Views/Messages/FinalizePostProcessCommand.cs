/*
 * Defines an empty message type that carries no data.
 */
namespace Studio2.Scripts.Views.Messages
{
	public class FinalizePostProcessCommand
	{
	}
}
