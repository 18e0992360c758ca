using System.ComponentModel;

namespace Jalvorix.Smartsuit.Studio
{
	/// <summary>A team's plan. GarmeDor's licence models and the 003 views share this one type; the views show its description.</summary>
	public enum RmpPlanType
	{
		[Description("Free plan")] FREE,
		[Description("Starter plan")] STARTER
	}
}
