/*
 * Outcome codes of Cognito operations, from Success at 0 to UnknownError at 11.
 */
namespace GarmeDor.models.auth
{
	public enum CognitoResult
	{
		Success,
		InvalidInput,
		UserAlreadyExists,
		InvalidPassword,
		UserNotFound,
		NotAuthorized,
		UserNotConfirmed,
		UserAlreadyConfirmed,
		IncorrectVerificationCode,
		Timeout,
		AppWillTerminate,
		UnknownError
	}
}
