/*
 * A message holding one flag, IsFull, fixed when the message is constructed.
 */
namespace Studio2.Scripts.Views.Messages
{
	public class PostProcessRequestMessage
	{
		public bool IsFull { get; private set; }

		public PostProcessRequestMessage(bool isFull)
		{
			IsFull = isFull;
		}
	}
}
