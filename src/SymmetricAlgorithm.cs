/*
 * Turns a single-block cipher primitive (TransformCore, supplied by subclasses) into a streaming
 * transform with chaining modes, ciphertext stealing and padding. Callers first Initialize with a
 * key and IV (or, for CTR, a vector provider), then call TransformBlock any number of times and
 * finish with TransformFinalBlock, which processes the tail, adds or strips padding and marks the
 * next call as the start of a new message. Partial input is carried between calls in mInputBuffer,
 * with mRemainderBytes as its count. mLiveIV is the running chaining value, reloaded from mInnerIV
 * at each message start. Output is appended to a caller-supplied list, and Dispose zeroes the IV
 * and work buffers.
 */
using System;
using System.Collections.Generic;
namespace Com.DalleVel.Security {

	public abstract class SymmetricAlgorithm: IDisposable {

		/// <summary>
		/// Every block operation, buffer size and padding count is measured in this many bytes; the
		/// constructor overwrites this initializer.
		/// </summary>
		public readonly int        mBlockSizeInBytes = 16;
		public readonly CipherDirection  mDirection;
		public readonly CipherMode       mMode;
		public readonly PaddingMode      mPadding;

		/// <summary>
		/// Null in ECB and ECBCTS; otherwise left untouched by transforms, so the same key and IV
		/// restart every message identically.
		/// </summary>
		protected byte[]           mInnerIV;              // internal initial vector
		/// <summary>
		/// Used only in CTR mode, where it fills mLiveIV with the counter block for a given
		/// ordinal.
		/// </summary>
		protected IVectorProvider  mVectorGenerator;
		/// <summary>
		/// Two blocks long because the stealing modes hold back up to two blocks for TransformTail.
		/// </summary>
		protected readonly byte[]  mInputBuffer;
		/// <summary>
		/// Two blocks long so the stealing tail can place the short final block after the full one.
		/// </summary>
		protected readonly byte[]  mOutputBuffer;

		/// <summary>
		/// Chaining register advanced by every Transform call; in CTR it receives each counter
		/// block.
		/// </summary>
		private readonly byte[]    mLiveIV;               // inner IV for each perticular block
		/// <summary>
		/// Set only by a successful Initialize; until then TransformBlock and TransformFinalBlock
		/// throw UnauthorizedAccessException.
		/// </summary>
		protected bool             mIsReady = false;
		/// <summary>
		/// True when the next TransformBlock begins a new message; set by Initialize and by
		/// TransformFinalBlock.
		/// </summary>
		protected bool             mIsHomeBlock = true;
		/// <summary>
		/// Bytes held in mInputBuffer; in the stealing modes this can exceed one block.
		/// </summary>
		protected int              mRemainderBytes = 0;
		/// <summary>
		/// Reset to 0 at each message start and incremented once per full block.
		/// </summary>
		protected uint             mOrdinal = 0;          // used for CTR mode


		public SymmetricAlgorithm (

			CipherDirection direction = CipherDirection.Encryption,
			CipherMode      mode      = CipherMode.CBC,
			PaddingMode     padding   = PaddingMode.PKCS7,
			int             blockSize = 16
			) {

			mDirection     = direction;
			mMode          = mode;
			mPadding       = padding;
			mBlockSizeInBytes = blockSize;

			// No size check is made on blockSize; the IV arrays below exist only for modes that
			// chain.
			this.mInputBuffer  = new byte[blockSize << 1];
			this.mOutputBuffer = new byte[blockSize << 1];

			if (this.mMode != CipherMode.ECB && this.mMode != CipherMode.ECBCTS) {
				this.mInnerIV  = new byte[blockSize];
				this.mLiveIV   = new byte[blockSize];
			}
		}

		public virtual bool Initialize(byte[] key, byte[] iv = null) {

			// CTR must use the overload that takes a vector provider.
			if (mMode == CipherMode.CTR) { return false; }

			// Check Initialization Vector in every mode except CipherMode.ECB and CipherMode.ECBCTS
			if (mMode != CipherMode.ECB && mMode != CipherMode.ECBCTS) {
				// The IV must be exactly one block; it is copied, so later changes to the caller's
				// array have no effect.
				if (iv == null || iv.Length != mBlockSizeInBytes) { return false; }
				iv.CopyTo(mInnerIV, 0);
			}

			// CFB and OFB only ever run the cipher forward, so they need the encryption key
			// schedule even when decrypting.
			bool status = (mDirection.Equals(CipherDirection.Encryption) ||
			               mMode.Equals(CipherMode.CFB) ||
			               mMode.Equals(CipherMode.OFB)) ?
			              (SetEncryptKey(key)) : (SetDecryptKey(key));

			// On a rejected key this returns before the ready flag is set.
			if (!status) {
				return false;
			}

			mIsHomeBlock = true;
			mIsReady = true;
			return true;
		}

		public virtual bool Initialize(byte[] key, IVectorProvider vectorGenerator) {

			// CTR encrypts counter blocks in both directions, so only the encryption key schedule
			// is set.
			if (mMode != CipherMode.CTR || vectorGenerator == null) {
				return false;
			}
			if (!SetEncryptKey(key)) {
				return false;
			}

			mVectorGenerator = vectorGenerator;
			mIsHomeBlock = true;
			mIsReady = true;
			return true;
		}


		/// <summary>
		/// Processes exactly one block from input at offset into the first block of output and
		/// advances mLiveIV; the caller must ensure a whole block is available.
		/// </summary>
		protected virtual void Transform(byte[] input, int offset, byte[] output) {

			switch (this.mMode) {

				case CipherMode.ECB:
				case CipherMode.ECBCTS:
					TransformCore(this.mDirection, input, offset, output);
					break;

				case CipherMode.CBC:
				case CipherMode.CBCCTS:
					if (this.mDirection.Equals(CipherDirection.Encryption)) {
						for (int i = 0; i < this.mBlockSizeInBytes; i++) {
							// CBC encryption XORs the plaintext into the register and encrypts it;
							// the ciphertext becomes the next register.
							this.mLiveIV[i] ^= input[offset++];
						}

						TransformCore(CipherDirection.Encryption, this.mLiveIV, 0, output);
						Array.Copy(output, this.mLiveIV, this.mBlockSizeInBytes);

					} else {

						TransformCore(CipherDirection.Decryption, input, offset, output);

						for (int i = 0; i < this.mBlockSizeInBytes; i++) {
							output[i] ^= this.mLiveIV[i];
						}

						// The register becomes this ciphertext block, ready for the next one.
						Array.Copy(input, offset, this.mLiveIV, 0, this.mBlockSizeInBytes);
					}
					break;

				case CipherMode.CFB:
					// CFB encrypts the register, then the register becomes the ciphertext: the
					// output when encrypting, the input when decrypting.
					TransformCore(CipherDirection.Encryption, this.mLiveIV, 0, output);

					if (this.mDirection.Equals(CipherDirection.Encryption)) {

						for (int i = 0; i < this.mBlockSizeInBytes; i++) {
							output[i] ^= input[offset++];
						}
						Array.Copy(output, this.mLiveIV, this.mBlockSizeInBytes);

					} else {

						Array.Copy(input, offset, this.mLiveIV, 0, this.mBlockSizeInBytes);

						for (int i = 0; i < this.mBlockSizeInBytes; i++) {
							output[i] ^= input[offset++];
						}
					}
					break;

				case CipherMode.OFB:
					// OFB encrypts the register in place, so the keystream never depends on the
					// data.
					TransformCore(CipherDirection.Encryption, this.mLiveIV, 0, this.mLiveIV);

					for (int i = 0; i < this.mBlockSizeInBytes; i++) {
						output[i] = (byte)(input[offset++] ^ this.mLiveIV[i]);
					}
					break;

				case CipherMode.PCBC:
					if (this.mDirection.Equals(CipherDirection.Encryption)) {

						for (int i = 0; i < this.mBlockSizeInBytes; i++) {
							this.mLiveIV[i] ^= input[offset++];
						}

						TransformCore(CipherDirection.Encryption, this.mLiveIV, 0, output);
						// Offset is rewound so the plaintext can be read again to form the next
						// register, plaintext XOR ciphertext.
						offset -= this.mBlockSizeInBytes;

						for (int i = 0; i < this.mBlockSizeInBytes; i++) {
							this.mLiveIV[i] = (byte)(input[offset++] ^ output[i]);
						}

					} else {

						TransformCore(CipherDirection.Decryption, input, offset, output);

						for (int i = 0; i < this.mBlockSizeInBytes; i++) {
							output[i] ^= this.mLiveIV[i];
						}

						for (int i = 0; i < this.mBlockSizeInBytes; i++) {
							// Here input holds ciphertext and output the recovered plaintext,
							// giving the same register as on encryption.
							this.mLiveIV[i] = (byte)(input[offset++] ^ output[i]);
						}
					}
					break;

				case CipherMode.CTR:
					// Post-increment: the first block uses ordinal 0, the next 1.
					this.mVectorGenerator.GetVector(this.mOrdinal++, this.mLiveIV);

					TransformCore(CipherDirection.Encryption, this.mLiveIV, 0, output);

					for (int i = 0; i < this.mBlockSizeInBytes; i++) {
						output[i] ^= input[offset++];
					}
					break;
			}
		}

		/// <summary>
		/// Finishes data that TransformBlock left in mInputBuffer, writing into mOutputBuffer;
		/// TransformFinalBlock emits the first mRemainderBytes bytes.
		/// </summary>
		protected virtual void TransformTail() {

			switch (this.mMode) {

				case CipherMode.CFB:
				case CipherMode.OFB:
				case CipherMode.CTR:
					if (this.mMode.Equals(CipherMode.CTR)) {
						// CTR uses the current ordinal without incrementing, as this is the last
						// block.
						this.mVectorGenerator.GetVector(this.mOrdinal, this.mLiveIV);
					}

					TransformCore(CipherDirection.Encryption, this.mLiveIV, 0, this.mOutputBuffer);

					for (int i = 0; i < this.mRemainderBytes; i++) {
						this.mOutputBuffer[i] ^= this.mInputBuffer[i];
					}
					break;

				case CipherMode.ECBCTS: {
						// remain is the length of the short last block; e.g. block 16 with 21
						// bytes held gives 5. The first block's output has its first 5 bytes moved
						// to 16..20, those bytes are replaced by the 5-byte tail, and the rebuilt
						// block is processed in place, giving 21 output bytes.
						int remain = this.mRemainderBytes - this.mBlockSizeInBytes;

						TransformCore(this.mDirection, this.mInputBuffer, 0, this.mOutputBuffer);

						Array.Copy(this.mOutputBuffer, 0, this.mOutputBuffer, this.mBlockSizeInBytes, remain);
						Array.Copy(this.mInputBuffer, this.mBlockSizeInBytes, this.mOutputBuffer, 0, remain);

						TransformCore(this.mDirection, this.mOutputBuffer, 0, this.mOutputBuffer);
					}
					break;

				case CipherMode.CBCCTS: {

						int remain = this.mRemainderBytes - this.mBlockSizeInBytes;

						if (this.mDirection.Equals(CipherDirection.Encryption)) {

							for (int i = 0; i < this.mBlockSizeInBytes; i++) {
								// The first held block is chained as in CBC; the first remain
								// bytes of its ciphertext become the short final output.
								this.mLiveIV[i] ^= this.mInputBuffer[i];
							}

							TransformCore(CipherDirection.Encryption, this.mLiveIV, 0, this.mOutputBuffer);

							Array.Copy(this.mOutputBuffer, 0, this.mOutputBuffer, this.mBlockSizeInBytes, remain);
							Array.Copy(this.mInputBuffer, this.mBlockSizeInBytes, this.mLiveIV, 0, remain);

							// The partial plaintext is zero-padded to a full block, XORed with
							// that ciphertext and encrypted again to form the full output block.
							Array.Clear(this.mLiveIV, remain, this.mBlockSizeInBytes - remain);

							for (int i = 0; i < this.mBlockSizeInBytes; i++) {
								this.mOutputBuffer[i] ^= this.mLiveIV[i];
							}

							TransformCore(CipherDirection.Encryption, this.mOutputBuffer, 0, this.mOutputBuffer);

						} else {

							// Decrypting the full block and XORing its first remain bytes with the
							// short ciphertext recovers the last plaintext bytes.
							TransformCore(CipherDirection.Decryption, this.mInputBuffer, 0, this.mOutputBuffer);
							int offset = this.mBlockSizeInBytes;

							for (int i = 0; i < remain; i++) {
								this.mOutputBuffer[i] ^= this.mInputBuffer[offset++];
							}

							Array.Copy(this.mOutputBuffer, 0, this.mOutputBuffer, this.mBlockSizeInBytes, remain);
							// The short ciphertext plus the rest of that decrypted block rebuild
							// the previous ciphertext, which is decrypted and unchained with the
							// register.
							Array.Copy(this.mInputBuffer, this.mBlockSizeInBytes, this.mOutputBuffer, 0, remain);

							TransformCore(CipherDirection.Decryption, this.mOutputBuffer, 0, this.mOutputBuffer);

							for (int i = 0; i < this.mBlockSizeInBytes; i++) {
								this.mOutputBuffer[i] ^= this.mLiveIV[i];
							}
						}
					}
					break;

				case CipherMode.PCBC:
					break;
			}
		}

		/// <summary>
		/// Emits one output block per completed input block and keeps any leftover for the next
		/// call or for TransformFinalBlock.
		/// </summary>
		public virtual void TransformBlock(byte[] input, int offset, int count, IList<byte> output) {

			if (!this.mIsReady) {
				throw new System.UnauthorizedAccessException();
			}

			if (this.mIsHomeBlock) {
				this.mRemainderBytes = 0;

				if (this.mMode.Equals(CipherMode.CTR)) {
					this.mOrdinal = 0;
				} else if (!this.mMode.Equals(CipherMode.ECB) && !this.mMode.Equals(CipherMode.ECBCTS)) {
					// Each message restarts chaining from the stored IV.
					this.mInnerIV.CopyTo(this.mLiveIV, 0);
				}

				this.mIsHomeBlock = false;
			}

			// A null or empty call still performs the message-start reset above.
			if (input == null || count <= 0) {
				return;
			}

			// Bytes needed to complete the held block; negative in stealing modes when more than
			// one block is held, e.g. 20 held of 16 gives -4.
			int length = this.mBlockSizeInBytes - this.mRemainderBytes;

			if (this.mRemainderBytes != 0) {

				// The stealing modes, ECBCTS onward, keep more than one block in reserve so that the
				// final block can still be stolen, so they take input only when it goes beyond that
				// reserve. The other modes flush as soon as one block is complete.
				if ((this.mMode < CipherMode.ECBCTS && count >= length) || (this.mMode >= CipherMode.ECBCTS && count > (this.mBlockSizeInBytes + length))) {

					if (length > 0) {
						Array.Copy(input, offset, this.mInputBuffer, this.mRemainderBytes, length);
					}

					Transform(this.mInputBuffer, 0, this.mOutputBuffer);

					// Add output from FIRST buffer
					for (int i = 0; i < this.mBlockSizeInBytes; i++) {
						output.Add(this.mOutputBuffer[i]);
					}

					if (this.mRemainderBytes > this.mBlockSizeInBytes) {
						this.mRemainderBytes -= this.mBlockSizeInBytes;

						// With 4 bytes left of a 20-byte hold, input over 28 bytes lets the second
						// block be completed and emitted now; otherwise the 4 bytes move to the
						// front.
						if (count + this.mRemainderBytes > (this.mBlockSizeInBytes << 1)) {
							length = this.mBlockSizeInBytes - this.mRemainderBytes;
							Array.Copy(input, offset, this.mInputBuffer, this.mBlockSizeInBytes + this.mRemainderBytes, length);

							Transform(this.mInputBuffer, this.mBlockSizeInBytes, this.mOutputBuffer);
							for (int i = 0; i < this.mBlockSizeInBytes; i++) {
								output.Add(this.mOutputBuffer[i]);
							}

						} else {
							Array.Copy(this.mInputBuffer, this.mBlockSizeInBytes, this.mInputBuffer, 0, this.mRemainderBytes);
						}
					}

					// A negative length means no input was consumed, so the shortened hold is
					// kept.
					if (length >= 0) {
						offset += length;
						count -= length;
						this.mRemainderBytes = 0;
					}
				}
			}

			// The stealing modes, ECBCTS onward, stop while two blocks or fewer remain, leaving the
			// last full block and any partial one for TransformTail.
			while (this.mMode < CipherMode.ECBCTS && count >= this.mBlockSizeInBytes ||
			       this.mMode >= CipherMode.ECBCTS && count > (this.mBlockSizeInBytes << 1)) {

				Transform(input, offset, this.mOutputBuffer);
				for (int i = 0; i < this.mBlockSizeInBytes; i++) {
					output.Add(this.mOutputBuffer[i]);
				}

				offset += this.mBlockSizeInBytes;
				count -= this.mBlockSizeInBytes;
			}

			if (count > 0) {
				// Leftover is appended after any bytes still held.
				Array.Copy(input, offset, this.mInputBuffer, this.mRemainderBytes, count);
				this.mRemainderBytes += count;
			}
		}

		/// <summary>
		/// Returns false on a bad length or padding; the message ends either way.
		/// </summary>
		public virtual bool TransformFinalBlock(byte[] input, int offset, int count, IList<byte> output) {

			if (!this.mIsReady) {
				throw new System.UnauthorizedAccessException();
			}
			
			this.TransformBlock(input, offset, count, output);
			bool status = true;

			if (this.mMode.Equals(CipherMode.CFB) || this.mMode.Equals(CipherMode.OFB) || this.mMode.Equals(CipherMode.CTR) || this.mMode >= CipherMode.ECBCTS) {

				// The stealing modes need more than one block in reserve; exactly one block or
				// less cannot be stolen.
				if (this.mMode >= CipherMode.ECBCTS && this.mRemainderBytes <= this.mBlockSizeInBytes) {
					status = false;

				} else if (this.mRemainderBytes > 0) {
					this.TransformTail();

					for (int i = 0; i < this.mRemainderBytes; i++) {
						output.Add(this.mOutputBuffer[i]);
					}
				}

			} else if (this.mDirection.Equals(CipherDirection.Encryption)) {

				// For Encryption
				int length = this.mBlockSizeInBytes - this.mRemainderBytes; // Number of padding bytes

				switch (this.mPadding) {

					case PaddingMode.PKCS7:
						for (int i = this.mRemainderBytes, n = 0; n < length; n++) {
							this.mInputBuffer[i++] = (byte)length;
						}
						break;

					case PaddingMode.ANSIX923:
						for (int i = this.mRemainderBytes, n = 1; n < length; n++) {
							this.mInputBuffer[i++] = 0x00;
						}
						this.mInputBuffer[this.mBlockSizeInBytes - 1] = (byte)length;
						break;

					case PaddingMode.ISO10126:
						// Random bytes, then the count byte.
						Array.Copy(Utils.GenerateRandom(length - 1), 0, this.mInputBuffer, this.mRemainderBytes, length - 1);
						this.mInputBuffer[this.mBlockSizeInBytes - 1] = (byte)length;
						break;

					case PaddingMode.ISO7816:
						// A 0x80 marker followed by zeros to the end of the block.
						this.mInputBuffer[this.mRemainderBytes] = 0x80;
						for (int i = this.mRemainderBytes + 1; length > 1; i++) {
							this.mInputBuffer[i] = 0x00;
							length--;
						}
						break;

					case PaddingMode.Zeros:
						for (int i = this.mRemainderBytes; length > 0; i++) {
							this.mInputBuffer[i] = 0x00;
							length--;
						}
						break;

					case PaddingMode.None:
						// Nothing is emitted, and held bytes are dropped with a false result.
						if (this.mRemainderBytes != 0) {
							status = false;
						}
						break;
				}

				if (this.mPadding != PaddingMode.None) {
					this.Transform(this.mInputBuffer, 0, this.mOutputBuffer);
					for (int i = 0; i < this.mBlockSizeInBytes; i++) {
						output.Add(this.mOutputBuffer[i]);
					}
				}

			} else if (this.mRemainderBytes != 0) {
				// Decryption in padded modes must end on a block boundary.
				status = false;

			} else {
				switch (this.mPadding) {
					case PaddingMode.None:
						break;

					case PaddingMode.PKCS7:
					case PaddingMode.ANSIX923:
					case PaddingMode.ISO10126: {
							int index = output.Count - 1;
							// The last byte gives the pad count and that many bytes are removed
							// without checking their values, which suits all three schemes; e.g. a
							// final 4 removes 4 bytes.
							int pad = output[index];

							if (pad < 1 || pad > this.mBlockSizeInBytes) {
								status = false;
								break;
							}
							while ((pad--) > 0) {
								output.RemoveAt(index--);
							}
							break;
						}

					case PaddingMode.ISO7816: {
							int index = output.Count - 1;
							byte data;
							int i;

							// Scans back at most one block, removing zeros until 0x80; any other
							// byte, or no marker, gives false, with the scanned bytes already
							// removed.
							for (i = 0; i < this.mBlockSizeInBytes; i++) {
								data = output[index];
								output.RemoveAt(index--);

								if (data == 0x80) {
									break;
								} else if (data != 0x00) {
									status = false;
									break;
								}
							}

							if (i == this.mBlockSizeInBytes) {
								status = false;
							}
							break;
						}

					case PaddingMode.Zeros: {
							int index = output.Count - 1;
							int i;

							// Removes up to one block of trailing zeros; finding none gives false.
							for (i = 0; i < this.mBlockSizeInBytes; i++) {
								if (output[index] != 0x00) {
									break;
								}
								output.RemoveAt(index--);
							}

							if (i == 0) {
								status = false;
							}
							break;
						}
				}
			}

			// The next TransformBlock starts a new message, even after a failure.
			this.mIsHomeBlock = true;
			return status;
		}

		public byte[] mIV {

			get {
				if (this.mInnerIV != null) {
					// A copy, so callers cannot alter the stored IV.
					return (byte[])this.mInnerIV.Clone();
				} else {
					return null;
				}
			}
		}

		public abstract string AlgorithmName { get; }
		public abstract int    mKeySize         { get; }
		public abstract int    mKeySizeInBytes  { get; }
		protected abstract bool SetEncryptKey(byte[] key);
		protected abstract bool SetDecryptKey(byte[] key);
		public abstract byte[] mKey { get; }
		/// <summary>
		/// Processes one block; it is also called with the same array as input and output.
		/// </summary>
		protected abstract void TransformCore(CipherDirection direction, byte[] input, int offset, byte[] output);

		// Implementation interface IDisposable
		private bool disposed;

		/// <summary>
		/// Zeroes the IVs and buffers; a second call does nothing.
		/// </summary>
		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			if (!this.disposed) {
				if (disposing) {
					if (this.mInnerIV != null) {
						Array.Clear(this.mInnerIV, 0, this.mInnerIV.Length);
					}
					if (this.mLiveIV != null) {
						Array.Clear(this.mLiveIV, 0, this.mLiveIV.Length);
					}
					if (this.mInputBuffer != null) {
						Array.Clear(this.mInputBuffer, 0, this.mInputBuffer.Length);
					}
					if (this.mOutputBuffer != null) {
						Array.Clear(this.mOutputBuffer, 0, this.mOutputBuffer.Length);
					}
				}
				this.disposed = true;
			}
		}

	} // End of Class

} // End of Package
