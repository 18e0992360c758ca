namespace GarmeDor.models
{
	/// <summary>The program a user works in (sent with update checks).</summary>
	public enum RmpUserPlatform
	{
		STUDIO
	}
}
