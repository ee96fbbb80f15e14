using Solriro.Drivers;
using System;
using System.Linq;

namespace BelriNor.Drivers.HLG.Command
{
    /// <summary>
    /// イーサネット設定読出し
    /// </summary>
    public class ComEthernetConfig : CommandBase
    {
        #region プロパティ
        public ushort ModbusPortNo { get; private set; }
        public ushort ToolPortNo { get; private set; }
        public string IpAddress { get; private set; }
        public string SubnetMask { get; private set; }
        public string DefaultGateway { get; private set; }
        #endregion

        #region コンストラクタ
        public ComEthernetConfig()
        {
            CodeType = FunctionCodeTypes.ReadHoldingRegister;
            StartAddres = 152;
            // 2 ports plus 3 groups of 4 octets makes 14 registers.
            RegisterCount = 14;
        }

        /// <summary>
        /// The address strings are parsed only later, in GetData, so a malformed one passes through
        /// here unnoticed.
        /// </summary>
        public ComEthernetConfig(ushort modbusPortNo, ushort toolPortNo, string ipAddress, string subnetMask, string defaultGateway)
        {
            CodeType = FunctionCodeTypes.ForceMultipleRegisters;
            StartAddres = 152;
            RegisterCount = 14;
            ModbusPortNo = modbusPortNo;
            ToolPortNo = toolPortNo;
            IpAddress = ipAddress;
            SubnetMask = subnetMask;
            DefaultGateway = defaultGateway;
        }

        #endregion

        #region パブリック関数
        /// <summary>
        /// 受信パケットからcomクラスをメンバ変数に設定する。
        /// </summary>
        /// <param name="data"></param>
        /// <returns>メンバ変数へのデータ設定結果（成功：true、失敗：false）</returns>
        public override bool SetData(byte[] data)
        {
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // Index 3 is the first byte of register data. Each register read then advances it
                // by 2.
                int index = 3;

                ModbusPortNo = ToUShortData(data, index);
                index += 2;
                ToolPortNo = ToUShortData(data, index);
                index += 2;

                ushort[] ip = new ushort[4];
                // The first register of each group goes into the last slot, so Join prints the
                // octets in reverse register order.
                ip[3] = ToUShortData(data, index);
                index += 2;
                ip[2] = ToUShortData(data, index);
                index += 2;
                ip[1] = ToUShortData(data, index);
                index += 2;
                ip[0] = ToUShortData(data, index);
                index += 2;
                IpAddress = string.Join(".", ip);

                ushort[] mask = new ushort[4];
                mask[3] = ToUShortData(data, index);
                index += 2;
                mask[2] = ToUShortData(data, index);
                index += 2;
                mask[1] = ToUShortData(data, index);
                index += 2;
                mask[0] = ToUShortData(data, index);
                index += 2;
                SubnetMask = string.Join(".", mask);

                ushort[] gateway = new ushort[4];
                gateway[3] = ToUShortData(data, index);
                index += 2;
                gateway[2] = ToUShortData(data, index);
                index += 2;
                gateway[1] = ToUShortData(data, index);
                index += 2;
                gateway[0] = ToUShortData(data, index);
                index += 2;
                DefaultGateway = string.Join(".", gateway);
            }

            return true;
        }

        /// <summary>
        /// 送信パケット生成
        /// </summary>
        /// <returns>送信パケットのbyte配列</returns>
        public override byte[] GetData()
        {
            var pack = CreateCommandBuffer();

            if (CodeType == FunctionCodeTypes.ForceMultipleRegisters)
            {
                // Each string needs at least four dot-separated numbers. Fewer make the indexing
                // below throw IndexOutOfRangeException, a non-number makes ushort.Parse throw
                // FormatException, and a null string throws at Split.
                ushort[] ipArray = IpAddress.Split('.').Select(x => ushort.Parse(x)).ToArray();
                ushort[] maskArray = SubnetMask.Split('.').Select(x => ushort.Parse(x)).ToArray();
                ushort[] gatewayArray = DefaultGateway.Split('.').Select(x => ushort.Parse(x)).ToArray();

                // Writes start at ParameterIndex in the buffer from CreateCommandBuffer and follow
                // the same order in which SetData reads.
                int index = ParameterIndex;

                SetUShortData(pack, index, ModbusPortNo);
                index += 2;
                SetUShortData(pack, index, ToolPortNo);
                index += 2;
                // Octets go out last-first to match the read layout.
                SetUShortData(pack, index, ipArray[3]);
                index += 2;
                SetUShortData(pack, index, ipArray[2]);
                index += 2;
                SetUShortData(pack, index, ipArray[1]);
                index += 2;
                SetUShortData(pack, index, ipArray[0]);
                index += 2;
                SetUShortData(pack, index, maskArray[3]);
                index += 2;
                SetUShortData(pack, index, maskArray[2]);
                index += 2;
                SetUShortData(pack, index, maskArray[1]);
                index += 2;
                SetUShortData(pack, index, maskArray[0]);
                index += 2;
                SetUShortData(pack, index, gatewayArray[3]);
                index += 2;
                SetUShortData(pack, index, gatewayArray[2]);
                index += 2;
                SetUShortData(pack, index, gatewayArray[1]);
                index += 2;
                SetUShortData(pack, index, gatewayArray[0]);
                index += 2;
            }

            return pack;
        }

        /// <summary>
        /// ドライバのモックモードの場合のレスポンス
        /// </summary>
        public override void DummyResponse(string serialNo)
        {
            if (CodeType == FunctionCodeTypes.ReadHoldingRegister)
            {
                // The same fixed values come back for every serial, and a mock write does not
                // change them.
                IpAddress = "192.168.1.5";
                SubnetMask = "255.255.255.0";
                DefaultGateway = "192.168.1.3";
                ModbusPortNo = 502;
                ToolPortNo = 49152;
            }
        }
        #endregion

        #region プライベート関数
        /// <summary>
        /// Reads the two bytes at index as a big-endian unsigned 16-bit value, swapping them on
        /// little-endian hosts.
        /// </summary>
        private ushort ToUShortData(byte[] src, int index)
        {
            byte[] dest = new byte[2];
            dest[0] = src[index];
            dest[1] = src[index + 1];

            // バイトオーダー
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(dest);
            }

            return BitConverter.ToUInt16(dest, 0);            
        }

        /// <summary>
        /// Writes data into src at index, high byte first. Here src is the buffer being filled.
        /// </summary>
        private void SetUShortData(byte[] src, int index, UInt16 data)
        {
            byte[] dest = BitConverter.GetBytes(data);

            // バイトオーダー
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(dest);
            }

            src[index] = dest[0];
            src[index + 1] = dest[1];
        }
        #endregion

    }
}
