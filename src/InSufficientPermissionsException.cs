/*
 * Adds no members to Exception and gives callers a separate type to catch apart from other
 * failures. It offers the three standard constructors plus a protected one that rebuilds it from
 * serialized data.
 */
namespace MimeTec.Applications.VPad
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Serializable, together with the protected constructor, lets the exception be serialized and
    /// restored along with its base data.
    /// </summary>
    [Serializable()]
    public class InSufficientPermissionsException : Exception, ISerializable
    {
        public InSufficientPermissionsException() : base() { }
        public InSufficientPermissionsException(string message) : base(message) { }
        public InSufficientPermissionsException(string message, Exception exception) : base(message, exception) { }

        //Special constructor for deserialization
        protected InSufficientPermissionsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
