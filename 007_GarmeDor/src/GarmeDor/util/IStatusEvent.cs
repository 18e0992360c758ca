namespace GarmeDorUtil.Extensions
{
	/// <summary>An incident or a maintenance window shown to the user.</summary>
	public interface IStatusEvent
	{
		string id { get; }
		string title { get; }
		string message { get; }
	}
}
