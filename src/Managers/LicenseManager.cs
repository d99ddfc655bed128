using System;
using System.Security.Cryptography;
using System.Text;

namespace MimeTec.Applications.VPad.Managers
{
    /// <summary>
    /// Identifies this machine for a licence and checks licence files.
    /// </summary>
    internal static class LicenseManager
    {
        /// <summary>
        /// This machine's id: a SHA-256 hash of the machine name and the user's identity, shown as
        /// four dash-separated groups of six hex digits.
        /// </summary>
        internal static string GetId()
        {
            using (SHA256 sha = SHA256.Create())
            {
                string hash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + SecurityManager.GetIdentity))).Replace("-", "");
                return hash.Substring(0, 6) + "-" + hash.Substring(6, 6) + "-" + hash.Substring(12, 6) + "-" + hash.Substring(18, 6);
            }
        }

        /// <summary>
        /// Verifies a licence file. The vendor's licence format and its verification key are not
        /// part of this code, and none may be made here, so no file can be verified: every file is
        /// refused and the trial remains the way in.
        /// </summary>
        internal static bool Verify(string FilePath)
        {
            return false;
        }
    }
}
