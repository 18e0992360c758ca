/*
 * Price categories; FREE is 0 and so the default value.
 */
namespace GarmeDor.models
{
	public enum PriceCategory
	{
		FREE,
		PAID
	}
}
