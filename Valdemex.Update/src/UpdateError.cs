/*
 * Holds an update failure's reason, causing exception and message, all set only in the
 * constructor.
 */
using System;

namespace Valdemex.Update
{
    public class UpdateError
    {
        public ErrorReason Reason { get; private set; }
        public Exception Exception { get; private set; }
        public string Message { get; private set; }

        public UpdateError(ErrorReason reason, Exception exception) : this(reason, exception, null) {}

        public UpdateError(ErrorReason reason, Exception exception, string message)
        {
            Reason = reason;
            Exception = exception;
            // A null message, including every call through the two-argument constructor, becomes a
            // fixed default string, so Message is never null.
            Message = message ?? "okaysir";
        }
    }
}
