using System;

namespace IOLinkCore.Communications.Responses
{
    /// <summary>
    /// DeviceDiscoveryの応答内容をあらわすクラス
    /// </summary>
    public class DeviceDiscoveryBody : IBody
    {
        /// <summary>
        /// 受信したBodyの値（byte[]）
        /// </summary>
        public byte[] Bytes { get; set; }

        /// <summary>
        /// MACアドレス
        /// </summary>
        public byte[] MacAddress { get; set; }

        public byte[] DebiceId { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="body">受信したBodyの値（byte[]）</param>
        public DeviceDiscoveryBody(byte[] body)
        {
            // Fixed offsets: flags at 0, MAC at 1 to 6, and the device id at 261 and 262. The body
            // must hold at least 263 bytes.
            this.Bytes = body;

            var index = 0;
            //MsgFlags
            index++;

            //MACアドレス
            this.MacAddress = new byte[6];
            Buffer.BlockCopy(body, index, this.MacAddress, 0, this.MacAddress.Length);
            index += this.MacAddress.Length;

            //Port
            index += 4;

            //FunctionTag.Len
            index++;

            //FunctionTag.Val
            index += 241;

            //Mode
            index++;

            //Device Count
            index++;

            //WarningCount
            index++;

            //OnOff
            index += 3;

            //Depth
            index += 2;

            //DeviceId
            this.DebiceId = new byte[2];
            Buffer.BlockCopy(body, index, this.DebiceId, 0, this.DebiceId.Length);
            index += this.DebiceId.Length;
        }
    }
}
