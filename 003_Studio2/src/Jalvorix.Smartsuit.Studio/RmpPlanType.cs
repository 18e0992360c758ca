namespace Jalvorix.Smartsuit.Studio
{
	/// <summary>A team's plan. GarmeDor's licence models and the 003 views share this one type.</summary>
	public enum RmpPlanType
	{
		FREE,
		STARTER
	}
}
