using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace MimeTec.Applications.VPad
{
    /// <summary>
    /// The exception that is thrown when an asynchronous operation fails.
    /// </summary>
    [Serializable]
    public class AsynchronousOperationException : Exception, ISerializable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AsynchronousOperationException" /> class.
        /// </summary>
        public AsynchronousOperationException()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsynchronousOperationException" /> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public AsynchronousOperationException(string message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsynchronousOperationException" /> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="exception">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public AsynchronousOperationException(string message, Exception exception)
            : base(message, exception)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsynchronousOperationException" /> class with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected AsynchronousOperationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
