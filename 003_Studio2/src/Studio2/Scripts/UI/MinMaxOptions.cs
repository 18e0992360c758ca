/*
 * Two-value enum naming a lower or upper bound; Min is the default, 0.
 */
namespace Studio2.Scripts.UI
{
	public enum MinMaxOptions
	{
		Min,
		Max
	}
}
