/*
 * Declares an exception type with the usual message and inner-exception constructors, plus the
 * protected constructor that serialization calls to rebuild it.
 */
namespace MimeTec.Applications.VPad
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// This attribute is needed together with the protected constructor for instances to serialize
    /// and deserialize.
    /// </summary>
    [Serializable()]
    public class ProfilesNotLoadedException : Exception, ISerializable
    {
        public ProfilesNotLoadedException() : base() { }
        public ProfilesNotLoadedException(string message) : base(message) { }
        public ProfilesNotLoadedException(string message, Exception exception) : base(message, exception) { }

        //Special constructor for deserialization
        protected ProfilesNotLoadedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
