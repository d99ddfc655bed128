/*
 * Adds no members to Exception and gives the program a distinct type to throw and catch. It has
 * the three standard constructors and a protected constructor that passes serialized data to
 * Exception.
 */
namespace MimeTec.Applications.VPad
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Serializable, together with the protected constructor, lets instances be serialized and
    /// rebuilt with their message and inner exception.
    /// </summary>
    [Serializable()]
    public class GeneralSecurityException : Exception, ISerializable
    {
        public GeneralSecurityException() : base() { }
        public GeneralSecurityException(string message) : base(message) { }
        public GeneralSecurityException(string message, Exception exception) : base(message, exception) { }

        //Special constructor for deserialization
        protected GeneralSecurityException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
