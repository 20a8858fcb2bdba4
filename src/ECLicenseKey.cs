namespace Com.DalleVel.Security
{
    /// <summary>
    /// ECLicenseKey
    /// </summary>
    public class ECLicenseKey
    {
        /// <summary>
        /// Key
        /// </summary>
        public readonly BigInteger mKey;
        /// <summary>
        /// Hash
        /// </summary>
        public readonly BigInteger mHash;
        /// <summary>
        /// ECLicenseKey
        /// </summary>
        /// <param name="key"></param>
        /// <param name="hash"></param>
        public ECLicenseKey(BigInteger key, BigInteger hash)
        {
            // Both values are fixed at construction and never checked here; whatever the caller
            // passes is kept.
            mKey = key;
            mHash = hash;
        }
    }
}
