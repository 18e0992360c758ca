/*
 * Exception that keeps an Error and builds its message from the error's code, a colon and its
 * message.
 */
using System;

namespace Jalvorix.CommandServerClient
{
    public class ResponseException : Exception
    {
        public Error Error { get; }

        public ResponseException(Error error) : base($"{error.Code}: {error.Message}")
        {
            Error = error;
        }
    }
}
