using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
namespace Com.DalleVel.Security {

	/// <summary>
	/// SM4 block cipher; BouncyCastle's SM4Engine transforms each 16-byte block.
	/// </summary>
	public class SM4: SymmetricAlgorithm {

		private readonly SM4Engine mEngine = new SM4Engine();
		private byte[]             mKeyValue;


		public SM4 (
			CipherDirection direction = CipherDirection.Encryption,
			CipherMode      mode      = CipherMode.CBC,
			PaddingMode     padding   = PaddingMode.PKCS7
			) : base(direction, mode, padding, 16) {
		}

		public override string AlgorithmName   { get { return "SM4"; } }
		public override int    mKeySize        { get { return 128; } }
		public override int    mKeySizeInBytes { get { return 16; } }

		public override byte[] mKey {
			get { return (byte[])this.mKeyValue?.Clone(); }
		}

		protected override bool SetEncryptKey(byte[] key) {
			return SetKey(true, key);
		}

		protected override bool SetDecryptKey(byte[] key) {
			return SetKey(false, key);
		}

		private bool SetKey(bool forEncryption, byte[] key) {
			if (key == null || key.Length != this.mKeySizeInBytes) {
				return false;
			}

			this.mKeyValue = (byte[])key.Clone();
			this.mEngine.Init(forEncryption, new KeyParameter(this.mKeyValue));
			return true;
		}

		// The engine is keyed for the direction that Initialize chose, which is the one passed here.
		protected override void TransformCore(CipherDirection direction, byte[] input, int offset, byte[] output) {
			this.mEngine.ProcessBlock(input, offset, output, 0);
		}

	} // End of Class

} // End of Package
