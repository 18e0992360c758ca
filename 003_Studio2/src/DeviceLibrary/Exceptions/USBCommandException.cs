/*
 * An exception for a failed USB command, keeping its numeric result code and which part answered.
 */
using System;

namespace DeviceLibrary.Exceptions
{
    /// <summary>A USB device refused a command with a result code.</summary>
    public class USBCommandException : Exception
    {
        public int resultCode { get; }
        public USBErrorCodeType errorCodeType { get; }

        /// <summary>
        /// The message joins the command name, error source and result code.
        /// </summary>
        public USBCommandException(string command, int resultCode, USBErrorCodeType errorCodeType)
            : base($"USB command {command} failed: {errorCodeType} result {resultCode}")
        {
            this.resultCode = resultCode;
            this.errorCodeType = errorCodeType;
        }
    }
}
