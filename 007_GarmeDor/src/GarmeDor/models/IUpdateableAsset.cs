/*
 * Contract for an object that updates itself from a T value.
 */
namespace GarmeDor.models
{
	public interface IUpdateableAsset<T>
	{
		void UpdateFrom(T value);
	}
}
