/*
 * Actor gender values with lower-case names; male is the default.
 */
namespace GarmeDor.models
{
	public enum ActorGender
	{
		male,
		female
	}
}
