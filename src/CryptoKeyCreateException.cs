/*
 * An exception type with the standard message and inner-exception constructors plus the
 * serialization constructor, marked serializable so instances can be rebuilt from
 * SerializationInfo.
 */
namespace MimeTec.Applications.VPad
{
    using System;
    using System.Runtime.Serialization;

    [Serializable()]
    public class CryptoKeyCreateException : Exception, ISerializable
    {
        public CryptoKeyCreateException() : base() { }
        public CryptoKeyCreateException(string message) : base(message) { }
        public CryptoKeyCreateException(string message, Exception exception) : base(message, exception) { }

        //Special constructor for deserialization
        protected CryptoKeyCreateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
