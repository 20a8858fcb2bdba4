using System;
using Org.BouncyCastle.Crypto.Digests;

namespace Com.DalleVel.Security
{
    /// <summary>
    /// SM3 hash; BouncyCastle's SM3Digest does the hashing, and DoFinal starts a new message.
    /// </summary>
    public class SM3 : SM3Digest, IDisposable
    {
        public SM3()
        {
        }

        /// <summary>
        /// Copies the state absorbed so far by t.
        /// </summary>
        public SM3(SM3 t) : base(t)
        {
        }

        public byte[] DoFinal()
        {
            byte[] retVal = new byte[GetDigestSize()];
            DoFinal(retVal, 0);
            return retVal;
        }

        /// <summary>
        /// Clears the state absorbed so far.
        /// </summary>
        public void Dispose()
        {
            Reset();
        }
    }
}
