using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace MimeTec.Applications.VPad.Utilities
{
    /// <summary>
    /// Contains methods for serialization.
    /// </summary>
    internal static class Serializer
    {
        /// <summary>
        /// Deserializes an object from a file.
        /// </summary>
        /// <typeparam name="T">A serializable type.</typeparam>
        /// <param name="FilePath">The file path containing the object.</param>
        internal static T DeSerializeObject<T>(string FilePath)
        {
            object Result = null;
            try
            {
                using (var ObjectStream = File.Open(FilePath, FileMode.Open))
                {
                    BinaryFormatter Formatter = new BinaryFormatter();
                    // The cast to T is inside the try, so a type mismatch also ends in the catch.
                    Result = (T)Formatter.Deserialize(ObjectStream);
                }
            }
            catch
            {
            }
            // Any failure is swallowed and default(T) is returned. This covers a missing file, bad
            // data or the wrong type, so callers cannot tell a failure from a stored default.
            return (Result != null) ? (T)Result : default(T);
        }

        /// <summary>
        /// Deserializes an object from a memory stream.
        /// </summary>
        /// <typeparam name="T">A serializable type.</typeparam>
        /// <param name="ObjectStream">The memory stream containing the object.</param>
        internal static T DeSerializeObject<T>(Stream ObjectStream)
        {
            object Result = null;
            try
            {
                BinaryFormatter Formatter = new BinaryFormatter();
                // Reading starts at the stream's current position. The stream is not disposed
                // here; the caller owns it.
                Result = (T)Formatter.Deserialize(ObjectStream);
            }
            catch
            {
            }
            return (Result != null) ? (T)Result : default(T);
        }

        /// <summary>
        /// Checks if an object is serialized in a stream.
        /// </summary>
        /// <param name="ObjectStream">The memory stream to check.</param>
        internal static bool IsSerialized(Stream ObjectStream)
        {
            object Result = null;
            try
            {
                BinaryFormatter Formatter = new BinaryFormatter();
                // The check reads a whole object and leaves the stream past it, so reset Position
                // before deserializing the same stream. A stored null also reads as false.
                Result = Formatter.Deserialize(ObjectStream);
            }
            catch
            {
                //not serialized
            }
            return (Result != null);
        }

        /// <summary>
        /// Checks if an object is serialized in a file.
        /// </summary>
        /// <param name="FilePath">The file to check.</param>
        internal static bool IsSerialized(string FilePath)
        {
            object Result = null;
            try
            {
                using (var ObjectStream = File.Open(FilePath, FileMode.Open))
                {
                    BinaryFormatter Formatter = new BinaryFormatter();
                    Result = Formatter.Deserialize(ObjectStream);
                }
            }
            catch
            {
                //not serialized
            }
            return (Result != null);
        }

        /// <summary>
        /// Serializes an object to a file.
        /// </summary>
        /// <param name="FilePath">The file path to save the object to.</param>
        /// <param name="TargetObject">The specified object to save.</param>
        /// <returns>Returns true if the object was saved.</returns>
        internal static bool SerializeObject(string FilePath, object TargetObject)
        {
            try
            {
                // FileMode.Create truncates an existing file first, so a failed Serialize returns
                // false and leaves the old contents lost.
                using (var ObjectStream = File.Open(FilePath, FileMode.Create))
                {
                    BinaryFormatter Formatter = new BinaryFormatter();
                    Formatter.Serialize(ObjectStream, TargetObject);
                }
                return true;
            }
            catch
            {
                //no objects to serialize
                return false;
            }
        }

        /// <summary>
        /// Serializes an object to a memory stream.
        /// </summary>
        /// <param name="TargetObject">The specified object to save.</param>
        internal static MemoryStream SerializeObject<T>(T TargetObject)
        {
            MemoryStream Output = new MemoryStream();
            BinaryFormatter Formatter = new BinaryFormatter();
            try
            {
                // On failure the stream is still returned, possibly empty or partly written,
                // rather than null.
                Formatter.Serialize(Output, TargetObject);
            }
            catch
            {
                //no object to serialize
            }
            // Rewound so the caller can read from the start straight away.
            Output.Position = 0;
            return Output;
        }
    }
}
