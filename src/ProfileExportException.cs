/*
 * A serializable exception with no members of its own; all four constructors forward to
 * System.Exception, including the protected one that rebuilds an instance from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace MimeTec.Applications.VPad
{
    [Serializable()]
    public class ProfileExportException : System.Exception
    {
        public ProfileExportException() : base() { }
        public ProfileExportException(string message) : base(message) { }
        public ProfileExportException(string message, System.Exception exception) : base(message, exception) { }
        protected ProfileExportException(SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
