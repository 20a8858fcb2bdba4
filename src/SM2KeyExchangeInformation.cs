namespace Com.DalleVel.Security
{
    /// <summary>
    /// 密钥协商相关信息
    /// </summary>
    public class SM2KeyExchangeInformation
    {
        /// <summary>
        /// PrivateKey
        /// </summary>
        public BigInteger PrivateKey;

        /// <summary>
        /// PublicKey
        /// </summary>
        public ECPoint PublicKey;

        /// <summary>
        /// r
        /// </summary>
        public BigInteger r;

        /// <summary>
        /// R
        /// </summary>
        public ECPoint R;

        /// <summary>
        /// Z
        /// </summary>
        public byte[] Z;

        /// <summary>
        /// Z of partner
        /// </summary>
        public byte[] PartnerZ;

        /// <summary>
        /// PublicKey of partner
        /// </summary>
        public ECPoint PartnerPublicKey;

        /// <summary>
        /// R of partner
        /// </summary>
        public ECPoint PartnerR;

        /// <summary>
        /// S1
        /// </summary>
        public byte[] S1;

        /// <summary>
        /// S2
        /// </summary>
        public byte[] S2;

        /// <summary>
        /// S of partner
        /// </summary>
        public byte[] PartnerS;
    }
}
