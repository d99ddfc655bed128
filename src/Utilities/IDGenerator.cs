using System;
using System.Diagnostics.CodeAnalysis;

namespace MimeTec.Applications.VPad.Utilities
{
    /// <summary>
    /// Uses the Microsoft Guid factory to provide unique given ID's
    /// </summary>
    internal static class IDGenerator
    {
        /// <summary>
        /// Returns Guid.Empty. Every call gives the same value, so it only marks an ID not yet
        /// assigned.
        /// </summary>
        internal static Guid GenerateBlankId()
        {
            //initalize our 38 character empty uid
            return new Guid();
        }

        /// <summary>
        /// Calls the Microsoft Guid system and uses the result to assign the given ID
        /// </summary>
        internal static Guid GenerateId()
        {
            return Guid.NewGuid();
        }
    }
}
