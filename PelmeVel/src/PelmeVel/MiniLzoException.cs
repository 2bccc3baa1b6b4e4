/*
 * Exception type for MiniLzo codec failures that pairs a message, and optionally an inner
 * exception, with an ErrorCodes value. The value tells which overrun or stream-end check failed.
 */
using System;


namespace PelmeVel
{
    [Serializable]
    public class MiniLzoException : Exception
    {
        public enum ErrorCodes
        {
            OutputOverrun,
            InputOverrun,
            LookbehindOverrun,
            EOFMarkerNotFound,
            InputNotConsumed,
            Unknown
        }
        public MiniLzoException(string message, ErrorCodes errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public MiniLzoException(string message, Exception inner, ErrorCodes errorCode) : base(message, inner)
        {
            ErrorCode = errorCode;
        }
        public ErrorCodes ErrorCode { get; set; }
    }
}
