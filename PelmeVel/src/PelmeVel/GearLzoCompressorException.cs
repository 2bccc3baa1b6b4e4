/*
 * Exception type for LZO compressor failures that pairs a message, and optionally an inner
 * exception, with an ErrorCodes value classifying the failure. Callers can branch on ErrorCode
 * instead of parsing the message, and the code can be changed after construction.
 */
using System;
using System.Runtime;

namespace PelmeVel
{
    [Serializable]
    public class GearLzoCompressorException : Exception
    {
        public enum ErrorCodes
        {
            BadHeader,
            LeftOverData,
            BadUncompressedTotalSize,
            BadCompressedSize,
            BadBlockBuffer,
            BadUncompressedDataSize,
            Unknown
        }
        public GearLzoCompressorException(string message, ErrorCodes errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public GearLzoCompressorException(string message, Exception inner, ErrorCodes errorCode) : base(message, inner)
        {
            ErrorCode = errorCode;
        }
        public ErrorCodes ErrorCode { get; set; }
    }
}
