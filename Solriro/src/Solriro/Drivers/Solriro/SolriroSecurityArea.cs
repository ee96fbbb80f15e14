/*
 * Encodes the security part of a request and decodes the one in a reply. The option flags decide
 * which fixed-size fields follow the option byte. GetBytes and GetRequestSize apply the same flag
 * rules to TSendParameters, and SetBytes and GetResponseSize apply the same rules to
 * TRecvParameters. This lets callers know the size of the section before they read or write it.
 */
namespace Solriro.Drivers.Solriro
{
    using System.Linq;
    using global::Solriro.Models;
    using global::Solriro.Models.Managers;
    using global::Solriro.Types;
    using AldaTia.CustomControls;
    using AldaTia.Logs;
    using AldaTia.Utilities.Helpers;

    internal class SolriroSecurityArea
    {
        public SolriroSecurityArea(TSendParameters sendParams)
        {
            SendParameters = sendParams;
        }

        public SolriroSecurityArea(byte[] bytes)
        {
            SetBytes(bytes);
        }

        public TSendParameters SendParameters { get; set; }

        public TRecvParameters RecvParameters { get; set; }

        /// <summary>
        /// The size grows with the flags: one option byte, plus 32 for authentication, plus 16 and
        /// 32 for encryption. Authentication alone gives 33, and authentication with encryption
        /// gives 81.
        /// </summary>
        public static int GetRequestSize(ConetEnums.SecurityOptions option)
        {
            int length = 0;
            length += (int)TSendParameters.CommandSize.SecurityOption;
            if (option.HasFlag(ConetEnums.SecurityOptions.Authentication))
            {
                length += (int)TSendParameters.CommandSize.AuthDigest;
            }

            if (option.HasFlag(ConetEnums.SecurityOptions.OfficialEncryption))
            {
                length += (int)TSendParameters.CommandSize.InitialVector;
                length += (int)TSendParameters.CommandSize.MACDigest;
            }

            return length;
        }

        /// <summary>
        /// The option and result bytes always count for 2. Authentication or the Null flag adds a
        /// 4-byte challenge, and encryption adds 48. Authentication with encryption gives 54.
        /// </summary>
        public static int GetResponseSize(ConetEnums.SecurityOptions option)
        {
            int length = 0;
            length += (int)TRecvParameters.CommandSize.SecurityOption;
            length += (int)TRecvParameters.CommandSize.SecurityResult;

            if (option.HasFlag(ConetEnums.SecurityOptions.Authentication) ||
                option.HasFlag(ConetEnums.SecurityOptions.Null))
            {
                length += (int)TRecvParameters.CommandSize.AuthChallengeCode;
            }

            if (option.HasFlag(ConetEnums.SecurityOptions.OfficialEncryption))
            {
                length += (int)TRecvParameters.CommandSize.InitialVector;
                length += (int)TRecvParameters.CommandSize.MACDigest;
            }

            return length;
        }

        // Client → Server
        // Command(2byte)| 0x80 | 送受信元(12byte) | Datasize(1) | Data(n1) | 送受信先(12byte) |
        // 認証方式(1) | DigestValue(32byte) | 暗号Offset(16Byte) | 暗号データ(n2Byte) | MACデータ(MAC_LEN) |
        public byte[] GetBytes()
        {
            // Fields are written in the same order that GetRequestSize counts them. The digest,
            // vector and MAC arrays are written as given, so their lengths must match CommandSize
            // for the size to hold.
            using (var stream = new CustomMemoryStream(true))
            {
                stream.Write((byte)SendParameters.SecurityOption);
                if (SendParameters.SecurityOption.HasFlag(ConetEnums.SecurityOptions.Authentication))
                {
                    stream.Write(SendParameters.AuthDigest);
                }

                if (SendParameters.SecurityOption.HasFlag(ConetEnums.SecurityOptions.OfficialEncryption))
                {
                    stream.Write(SendParameters.InitialVector);
                    stream.Write(SendParameters.MACDigest);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the fields in the order GetResponseSize counts them. The literal lengths 4, 16 and
        /// 32 must stay in step with TRecvParameters.CommandSize.
        /// </summary>
        private void SetBytes(byte[] bytes)
        {
            using (var stream = new CustomMemoryStream(bytes, true))
            {
                var recvParams = new TRecvParameters()
                {
                    SecurityOption = (ConetEnums.SecurityOptions)(byte)stream.ReadByte(),
                    SecurityResult = (ConetEnums.SecurityResults)(byte)stream.ReadByte()
                };

                if (recvParams.SecurityOption.HasFlag(ConetEnums.SecurityOptions.Authentication) ||
                    recvParams.SecurityOption.HasFlag(ConetEnums.SecurityOptions.Null))
                {
                    recvParams.AuthChallengeCode = stream.Read(4);
                }

                if (recvParams.SecurityOption.HasFlag(ConetEnums.SecurityOptions.OfficialEncryption))
                {
                    recvParams.InitialVector = stream.Read(16);
                    recvParams.MACDigest = stream.Read(32);
                }

                this.RecvParameters = recvParams;
            }
        }

        public struct TSendParameters
        {
            /// <summary>
            /// Sizes are in bytes and feed GetRequestSize.
            /// </summary>
            public enum CommandSize
            {
                SecurityOption = 1,
                AuthDigest = 32,
                InitialVector = 16,
                MACDigest = 32,
            }

            public ConetEnums.SecurityOptions SecurityOption { get; set; }

            public byte[] AuthDigest { get; set; }

            public byte[] InitialVector { get; set; }

            public byte[] MACDigest { get; set; }
        }

        public struct TRecvParameters
        {
            /// <summary>
            /// Sizes are in bytes and feed GetResponseSize.
            /// </summary>
            public enum CommandSize
            {
                SecurityOption = 1,
                SecurityResult = 1,
                AuthChallengeCode = 4,
                InitialVector = 16,
                MACDigest = 32,
            }

            public ConetEnums.SecurityOptions SecurityOption { get; set; }

            public ConetEnums.SecurityResults SecurityResult { get; set; }

            // 認証する場合はDigestValue、認証しない場合は認証チャレンジコードを格納
            public byte[] AuthChallengeCode { get; set; }

            public byte[] InitialVector { get; set; }

            public byte[] MACDigest { get; set; }
        }
    }
}
