using System;

namespace MimeTec.Libraries.CryptoEngine.Utilities
{
    /// <summary>
    /// The unit a value is given in. Each value is a power of 1024; aliases share a value.
    /// </summary>
    public enum Differential
    {
        /// <summary>Bytes.</summary>
        None = 0,
        /// <summary>Bytes.</summary>
        B = 0,
        /// <summary>Bytes.</summary>
        Byte = 0,
        /// <summary>Bytes.</summary>
        Default = 0,
        /// <summary>Megabytes (1024 × 1024 bytes).</summary>
        MB = 2,
        /// <summary>Megabytes.</summary>
        MegaBytes = 2,
        /// <summary>Megabytes.</summary>
        Megabyte = 2
    }

    /// <summary>
    /// The unit a value is converted to, with the same values as <see cref="Differential"/>.
    /// </summary>
    public enum StorageBase
    {
        /// <summary>Bytes.</summary>
        None = 0,
        /// <summary>Bytes.</summary>
        B = 0,
        /// <summary>Bytes.</summary>
        Byte = 0,
        /// <summary>Bytes.</summary>
        Default = 0,
        /// <summary>Megabytes (1024 × 1024 bytes).</summary>
        MB = 2,
        /// <summary>Megabytes.</summary>
        MegaBytes = 2,
        /// <summary>Megabytes.</summary>
        Megabyte = 2
    }

    /// <summary>
    /// Converts storage sizes between units.
    /// </summary>
    public static class StorageConverter
    {
        /// <summary>
        /// Expresses a value given in one unit in another unit, e.g. (MB, 2, B) gives 2097152.
        /// </summary>
        /// <param name="Unit">The unit Value is given in</param>
        /// <param name="Value">The size</param>
        /// <param name="Result">The unit of the result</param>
        /// <returns>The size in the Result unit</returns>
        public static double Convert(Differential Unit, double Value, StorageBase Result)
        {
            return Value * Math.Pow(1024, (int)Unit - (int)Result);
        }
    }
}
