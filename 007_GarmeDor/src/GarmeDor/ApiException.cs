using System;

namespace GarmeDor
{
	/// <summary>A request the cloud API answered with an error; <see cref="Result"/> says what kind of refusal it was.</summary>
	public class ApiException : InvalidOperationException
	{
		public enum ApiResult
		{
			Failed,
			Forbidden,
			InsufficientRole,
		}

		public ApiResult Result { get; }

		public ApiException(string message, ApiResult result) : base(message)
		{
			Result = result;
		}

		/// <summary>The result for a GraphQL errorType: "Unauthorized"/"Forbidden" refuse the request, "InsufficientRole" the user's role.</summary>
		public static ApiResult ResultFromErrorType(string errorType)
		{
			switch (errorType)
			{
				case "Unauthorized":
				case "Forbidden":
				case "UnauthorizedException":
					return ApiResult.Forbidden;
				case "InsufficientRole":
					return ApiResult.InsufficientRole;
				default:
					return ApiResult.Failed;
			}
		}
	}
}
