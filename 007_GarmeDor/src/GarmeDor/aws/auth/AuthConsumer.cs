/*
 * Names the authentication consumer; Studio, value 0, is its only member.
 */
namespace GarmeDor.models.auth
{
	public enum AuthConsumer
	{
		Studio
	}
}
