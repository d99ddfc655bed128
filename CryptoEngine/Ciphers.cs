namespace MimeTec.Libraries.CryptoEngine
{
    /// <summary>
    /// The random engines that fill new keys with pad bytes.
    /// </summary>
    public enum Ciphers
    {
        /// <summary>AES-256 in counter mode, keyed and seeded from the system CSPRNG.</summary>
        Rijndael
    }
}
