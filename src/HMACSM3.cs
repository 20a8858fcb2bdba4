/*
 * Computes HMAC over the SM3 hash. The key is padded to one 64-byte block and XORed with 0x36 and
 * 0x5c. The inner SM3 digests the inner pad followed by the message, and a fresh outer SM3 digests
 * the outer pad followed by that inner digest. The inner pad is fed lazily on the first update or
 * final call, tracked by mIsHashing, so one instance can authenticate several messages in turn.
 * Dispose zeroes the key material.
 */
using System;
using System.IO;

namespace Com.DalleVel.Security
{
    /// <summary>
    /// HMACSM3
    /// </summary>
    public class HMACSM3 : IDisposable
    {
        /// <summary>
        /// This is the SM3 digest length; HashSize reports it in bits, as 256.
        /// </summary>
        public const int HashSizeInBytes = 32;
        public const int BlockSizeInBytes = 64;
        public string AlgorithmName
        {
            get
            {
                return "HMACSM3";
            }
        }

        private readonly byte[] mInnerKey;
        private readonly byte[] mOuterKey;
        private readonly byte[] mKeyValue;
        /// <summary>
        /// True once the inner pad has been fed for the current message; DoFinal clears it.
        /// </summary>
        private bool mIsHashing;
        private bool disposed;

        public int HashSize
        {
            get
            {
                return (HashSizeInBytes * 8);
            }
        }

        private SM3 mInnerHash = new SM3();

        /// <summary>
        /// Without a key argument, a BlockSizeInBytes-byte key from Utils.GenerateRandom is used.
        /// It can be read back through mKey.
        /// </summary>
        public HMACSM3() : this(Utils.GenerateRandom(BlockSizeInBytes))
        {
        }

        public HMACSM3(byte[] key)
        {
            if (key == null)
            {
                throw new ArgumentNullException();
            }

            // A key longer than one block is replaced by its 32-byte SM3 digest, so a 100-byte key
            // is used as 32 bytes. Shorter keys are copied, so later changes to the caller's array
            // have no effect.
            if (key.Length > BlockSizeInBytes)
            {
                using (SM3 keySm3 = new SM3())
                {
                    keySm3.BlockUpdate(key);
                    mKeyValue = keySm3.DoFinal();
                }
            }
            else
            {
                mKeyValue = (byte[])key.Clone();
            }

            mInnerKey = new byte[BlockSizeInBytes];
            mOuterKey = new byte[BlockSizeInBytes];

            for (int i = 0; i < BlockSizeInBytes; i++)
            {
                // Positions past the key act as zero bytes, so they hold the bare pad constants.
                if (i < mKeyValue.Length)
                {
                    mInnerKey[i] = (byte)(mKeyValue[i] ^ 0x36);
                    mOuterKey[i] = (byte)(mKeyValue[i] ^ 0x5c);
                }
                else
                {
                    mInnerKey[i] = 0x36;
                    mOuterKey[i] = 0x5c;
                }
            }
        }

        public void Update(byte input)
        {
            if (!mIsHashing)
            {
                mInnerHash.BlockUpdate(mInnerKey);
                mIsHashing = true;
            }
            mInnerHash.Update(input);
        }

        public void BlockUpdate(byte[] input, int offset, int count)
        {
            if (!mIsHashing)
            {
                mInnerHash.BlockUpdate(mInnerKey);
                mIsHashing = true;
            }
            mInnerHash.BlockUpdate(input, offset, count);
        }

        public void BlockUpdate(byte[] input)
        {
            if (!mIsHashing)
            {
                mInnerHash.BlockUpdate(mInnerKey);
                mIsHashing = true;
            }
            mInnerHash.BlockUpdate(input, 0, input.Length);
        }

        public byte[] DoFinal()
        {
            // An empty message still starts with the inner pad, which gives the HMAC of zero
            // bytes.
            if (!mIsHashing)
            {
                mInnerHash.BlockUpdate(mInnerKey);
                mIsHashing = true;
            }

            using (SM3 outerSm3 = new SM3())
            {
                outerSm3.BlockUpdate(mOuterKey);
                // The outer hash input is the outer pad block followed by the 32-byte inner
                // digest.
                outerSm3.BlockUpdate(mInnerHash.DoFinal());
                // Clearing the flag makes the next update begin a new message with the inner pad.
                mIsHashing = false;
                return outerSm3.DoFinal();
            }
        }

        public int DoFinal(byte[] output, int offset)
        {
            if (!mIsHashing)
            {
                mInnerHash.BlockUpdate(mInnerKey);
                mIsHashing = true;
            }

            using (SM3 outerSm3 = new SM3())
            {
                outerSm3.BlockUpdate(mOuterKey);
                outerSm3.BlockUpdate(mInnerHash.DoFinal());
                mIsHashing = false;
                return outerSm3.DoFinal(output, offset);
            }
        }

        public byte[] ComputeHash(Stream input)
        {
            byte[] Buffer = new byte[4096];
            int Size;
            do
            {
                // Reads 4096-byte chunks until Read returns 0, feeding only the bytes actually
                // read.
                Size = input.Read(Buffer, 0, 4096);
                if (Size > 0)
                {
                    BlockUpdate(Buffer, 0, Size);
                }
            } while (Size > 0);
            return DoFinal();
        }

        public byte[] ComputeHash(byte[] input)
        {
            BlockUpdate(input, 0, input.Length);
            return DoFinal();
        }

        public byte[] ComputeHash(byte[] input, int offset, int count)
        {
            BlockUpdate(input, offset, count);
            return DoFinal();
        }


        public byte[] mKey
        {
            get
            {
                // Returns a copy, so callers cannot alter the key in use; the inner and outer pads
                // were already derived from it.
                return (byte[])mKeyValue.Clone();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Zeroes the stored key and both pads only when called from Dispose. Calls after the first
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose of managed resources
                    
                    if (mInnerHash != null)
                    {
                        mInnerHash.Dispose();
                    }

                    if (mKeyValue != null)
                    {
                        Array.Clear(mKeyValue, 0, mKeyValue.Length); // Clear the sensitive data
                    }

                    if (mInnerKey != null)
                    {
                        Array.Clear(mInnerKey, 0, mInnerKey.Length); // Clear the sensitive data
                    }

                    if (mOuterKey != null)
                    {
                        Array.Clear(mOuterKey, 0, mOuterKey.Length); // Clear the sensitive data
                    }
                }

                disposed = true;
            }
        }


    }
}
