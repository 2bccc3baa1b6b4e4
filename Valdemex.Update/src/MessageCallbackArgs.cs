/*
 * Holds a message event's type, text and error as read-only event data, all set once in the
 * constructor through private setters.
 */
using System;

namespace Valdemex.Update {
    public class MessageCallbackArgs : EventArgs {
        public MessageType Type {
            get { return type; }
            private set { type = value; }
        }

        public string Message {
            get { return message; }
            private set { message = value; }
        }

        public UpdateError Error {
            get { return error; }
            private set { error = value; }
        }

        public MessageCallbackArgs(MessageType type, string message) : this(type, message, null) {
        }

        public MessageCallbackArgs(MessageType type, string message, UpdateError error) {
            Type = type;
            // The stored text is built by a helper call from the type and the given message, so it
            // may differ from the argument.
            Message = global::Ⴈ.ႠႨ.Ⴀ<string, object, object> (PeerInfo.ႠႤ(null, typeof(UpdaterPackage), 278137652, 5), PatcherStateChangeCallbackArgs.Ⴗ<object>((object) type, 356, 313), message, '̖', 840);
            // A null error, including from the two-argument constructor, becomes an Unknown-reason
            // placeholder, so Error is never null.
            Error = error == null ? new UpdateError(ErrorReason.Unknown, new Exception()) : error;
        }

        private MessageType type;
        private UpdateError error;
        private string message;
    }
}
