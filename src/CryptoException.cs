using System;
using System.Runtime.Serialization;

namespace MimeTec.Applications.VPad
{
    /// <summary>
    /// Handle Cryptographic specific errors
    /// </summary>
    [Serializable]
    public class CryptoException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoException"/> class.
        /// </summary>
        public CryptoException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public CryptoException(string message)
            : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="exception">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public CryptoException(string message, Exception exception)
            : base(message, exception) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptoException"/> class.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        protected CryptoException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
