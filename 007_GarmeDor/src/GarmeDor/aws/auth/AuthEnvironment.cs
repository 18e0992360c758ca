namespace GarmeDor.models.auth
{
	/// <summary>The backend a client talks to. The upper-case and short names are the other spellings the callers use.</summary>
	public enum AuthEnvironment
	{
		Development,
		DevRelease,
		Staging,
		Production,
		LocalHost,
		Daily,
		DEV = Development,
		DEV_RELEASE = DevRelease,
		STAGING = Staging,
		PRODUCTION = Production,
		Prod = Production,
		Local = LocalHost
	}
}
