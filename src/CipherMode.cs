namespace Com.DalleVel.Security
{
    /// <summary>
    /// Specifies the block cipher mode to use for encryption.
    /// </summary>
    public enum CipherMode
    {
        /// <summary>
        /// Electronic codebook (ECB) mode encryption.
        /// </summary>
        ECB = 0,

        /// <summary>
        /// Cipher-block chaining (CBC) mode encryption.
        /// </summary>
        CBC = 1,

        /// <summary>
        /// Cipher feedback (CFB) mode encryption.
        /// </summary>
        CFB = 2,

        /// <summary>
        /// Output feedback (OFB) mode encryption.
        /// </summary>
        OFB = 3,

        /// <summary>
        /// Plaintext cipher-block chaining (PCBC) mode encryption.
        /// </summary>
        PCBC = 4,

        /// <summary>
        /// Counter (CTR) mode encryption.
        /// </summary>
        CTR = 5,

        /// <summary>
        /// Electronic codebook (ECB) mode encryption with ciphertext stealing (CTS).
        /// </summary>
        ECBCTS = 100,

        /// <summary>
        /// Cipher-block chaining (CBC) mode encryption with ciphertext stealing (CTS).
        /// </summary>
        CBCCTS = 101,
    }

    /// <summary>
    /// Specifies the padding mode to use for encryption.
    /// </summary>
    public enum PaddingMode
    {
        /// <summary>
        /// Pad with growing padding block (PKCS7) as per RFC 5652.
        /// </summary>
        PKCS7 = 0,

        /// <summary>
        /// Pad with zeros, followed by a byte containing the number of padded bytes.
        /// </summary>
        ANSIX923 = 1,

        /// <summary>
        /// Pad with cryptographically random bytes (ISO10126), followed by a byte containing the number of padded bytes.
        /// </summary>
        ISO10126 = 2,

        /// <summary>
        /// Pad with a single byte with the value '0x80', followed by zeroes (ISO7816-4).
        /// </summary>
        ISO7816 = 3,

        /// <summary>
        /// Pad with zeroes (Null).
        /// </summary>
        Zeros = 4,

        /// <summary>
        /// No padding.
        /// </summary>
        None = 5,
    }

    /// <summary>
    /// Specifies the direction of encryption of a block cipher.
    /// </summary>
    public enum CipherDirection
    {
        /// <summary>
        /// Encrypting plaintext and producing ciphertext.
        /// </summary>
        Encryption = 0,

        /// <summary>
        /// Decrypting ciphertext and producing plaintext.
        /// </summary>
        Decryption = 1,
    }
}
