/*
 * Exception that carries an ErrorCode, uses the code's description as its message, and exposes a
 * metadata dictionary that subclasses can fill with context.
 */
using System;
using System.Collections.Generic;
using Entities.Extensions;
using Studio2.Scripts.UI.MessageBox;

namespace Studio2.Scripts.Exceptions;

public class ErrorCodeException : Exception
{
    public ErrorCode errorCode { get; }
    /// <summary>
    /// Created empty with each instance; the constructors leave it empty.
    /// </summary>
    public Dictionary<string, object> metadata { get; } = new();

    public ErrorCodeException(ErrorCode errorCode)
        : base(errorCode.GetDescription())
    {
        this.errorCode = errorCode;
    }

    public ErrorCodeException(ErrorCode errorCode, Exception innerException)
        : base(errorCode.GetDescription(), innerException)
    {
        this.errorCode = errorCode;
    }
}
