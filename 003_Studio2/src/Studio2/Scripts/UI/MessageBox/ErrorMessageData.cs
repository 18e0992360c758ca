/*
 * Carries one error to display, together with its exception, repeat count, log file name, related
 * Unity object and extra metadata.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#nullable enable

namespace Studio2.Scripts.UI.MessageBox
{
   
    public class ErrorMessageData : IEquatable<ErrorMessageData>
    {
        public ErrorMessage ErrorMessage;

        public Exception Exception;

        public int RepeatedTimes;

        public string LogfileName;

        public UnityEngine.Object Object;

        public Dictionary<string, object> Metadata;

        /// <summary>
        /// Equality depends on the error code alone, so two entries with different exceptions or
        /// counts compare equal and hash alike, and hashed collections treat them as one. A null
        /// argument gives false.
        /// </summary>
        public bool Equals(ErrorMessageData other)
        {
            return this.ErrorMessage.ErrorCode == other?.ErrorMessage.ErrorCode;
        }

        public override bool Equals(object other)
        {
            return other is ErrorMessageData m && Equals(m);
        }

        public override int GetHashCode()
        {
            return ErrorMessage.ErrorCode.GetHashCode();
        }
    }
}
