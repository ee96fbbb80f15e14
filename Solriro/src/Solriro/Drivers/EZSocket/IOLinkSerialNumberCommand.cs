/*
 * Builds an SLMP request that reads the identification block of an IO-Link device from dual-port
 * memory starting at word 0x01000000, and parses the reply into seven ASCII text properties.
 * GetData produces a 19-byte header followed by a 6-byte request body. SetData checks the reply
 * header and end code, copies exactly 784 payload bytes, converts them through
 * EZSocketCommandHelper and cuts the text fields at fixed 112-byte steps. The two methods share
 * only constants, so they can be called in either order, but the text properties hold values only
 * after SetData returns true.
 */
using Solriro.Drivers.EZSocket;
using AldaTia.Logs;
using System;
using System.Linq;
using System.Text;
using static Solriro.Drivers.EZSocket.EZSCommandBase;

namespace Solriro.Drivers.EZSocket
{
    /// <summary>
    /// IOLinkのSerialNumberの情報をIOM経由で読み取る(SLMP)
    /// </summary>
    public class IOLinkSerialNumberCommand : EZSCommandBase
    {
        /// <summary>
        /// 読み出しコード
        /// </summary>
        private const ushort ReadCommandCode = 0x0613;

        /// <summary>
        /// Sent as the two bytes right after the command code in the request header.
        /// </summary>
        private const ushort CommandSubCode = 0x0000;

        /// <summary>
        /// Fixed reply header length in bytes: type, serial and routing fields, a 2-byte response
        /// length at offset 11 and a 2-byte end code at offset 13, so the payload starts at byte
        /// 15.
        /// </summary>
        private const int MinFrameSize = 15;
        /// <summary>
        /// Bytes counted in the request length ahead of the body: 2 for the monitoring timer, 2 for
        /// the command code and 2 for the subcommand.
        /// </summary>
        private const ushort MinimumReqDataLength = 6;
        /// <summary>
        /// The response length at offset 11 includes the 2-byte end code, so the payload length is
        /// that value minus 2.
        /// </summary>
        private const ushort MinimumResDataLength = 2;

        /// <summary>
        /// Reply type that SetData expects; it equals the request type 0x54 with bit 0x80 set.
        /// </summary>
        private const ushort CorrectFType = 0xD4;
        /// <summary>
        /// Word count put in the request body: 392 words, which are the 784 payload bytes that
        /// SetData insists on.
        /// </summary>
        private const ushort WordSize = 196 * 2;

        /// <summary>
        /// Byte offsets within the converted payload; consecutive fields are 56 words (112 bytes)
        /// apart, so the last field, at 672, ends exactly at byte 784.
        /// </summary>
        private const int VendorNameIndex = 0 * 2;
        private const int VendorTextIndex = 56 * 2;
        private const int ProductNameIndex = 112 * 2;
        private const int ProductIDIndex = 168 * 2;
        private const int ProductTextIndex = 224 * 2;
        private const int SerialNumberIndex = 280 * 2;
        private const int HardwareRevisionIndex = 336 * 2;


        /// <summary>
        /// ポート設定領域ベースアドレス(バッファメモリアドレス)
        /// </summary>
        private const uint PortConfigBaseAddress = 0x01000000;


        public IOLinkSerialNumberCommand()
        {
            // Marks the command for the dual-port memory path, the same value as
            // CommTypes.Session.
            CommType = CommTypes.SLMPDualPortMemory;
        }

        /// <summary>
        /// General.Identification予約済み(VendorNameから始まるIdentification.システム定義VendorName..DeviceStatusまで) 
        /// </summary>
        public ValidationAndBackupTypes ValidationAndBackupType
        {
            get;
            set;
        }

        /// <summary>
        /// Identification.システム定義VendorName
        /// </summary>
        public string VendorName
        {
            get;
            set;
        }

        /// <summary>
        /// Identification.システム定義VendorText
        /// </summary>
        public string VendorText
        {
            get;
            set;
        }

        /// <summary>
        /// Identification.システム定義ProductName
        /// </summary>
        public string ProductName
        {
            get;
            set;
        }

        /// <summary>
        /// Identification.ProductID
        /// </summary>
        public string ProductID
        {
            get;
            set;
        }

        /// <summary>
        /// Identification.システム定義ProductText
        /// </summary>
        public string ProductText
        {
            get;
            set;
        }

        /// <summary>
        /// Identification.SerialNumber
        /// </summary>
        public string SerialNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Identification.システム定義HardwareRevision
        /// </summary>
        public string HardwareRevision
        {
            get;
            set;
        }

        /// <summary>
        /// 先頭ワードNo
        /// </summary>
        private uint FirstWordNo
        {
            // Always the fixed base address; nothing in an instance changes it.
            get
            {
                return (PortConfigBaseAddress);
            }
        }

        /// <summary>
        /// ネットワークコントローラー(AJ39LT1-ET)に送信するデータを取得する
        /// このクラスのインスタンスのプロパティを使用して送信するバイナリデータを作成する
        /// </summary>
        /// <returns>送信データ</returns>
        public override byte[] GetData()
        {
            /// 要求データ


            byte[] req = new byte[]
                         {
                             BitConverter.GetBytes(FirstWordNo)[0],
                             BitConverter.GetBytes(FirstWordNo)[1],
                             BitConverter.GetBytes(FirstWordNo)[2],
                             BitConverter.GetBytes(FirstWordNo)[3],
                             BitConverter.GetBytes(WordSize)[0],
                             BitConverter.GetBytes(WordSize)[1],
                         };


            // Header template of 19 bytes; positions 11 to 18 are filled below with the request
            // length, monitoring timer, command code and subcommand.
            byte[] res = new byte[]
                          {
                              BitConverter.GetBytes(0x54)[0],      /// Ethernet Type
                              BitConverter.GetBytes(0x54)[1],      /// Ethernet Type
                              BitConverter.GetBytes(0x0000)[0],    /// フレームID
                              BitConverter.GetBytes(0x0000)[1],    /// フレームID
                              BitConverter.GetBytes(0)[0],         /// 予約済み
                              BitConverter.GetBytes(0)[1],         /// 予約済み
                              0,                                   /// NetNo
                              0,                                   /// NodeNo
                              BitConverter.GetBytes(0)[0],          /// DstProcNo
                              BitConverter.GetBytes(0)[1],          /// DstProcNo
                              0,                                   /// SrcNetNo
                              0,                                   /// SrcNodeNo
                              0,                                   /// SrcProcNo
                              0,                                   /// 予約済み
                              0,                                   /// 予約済み
                              0,                                   /// 予約済み
                              0,                                   /// 予約済み
                              0,                                   /// 予約済み
                              0,                                   /// 予約済み
                          };

            int commandSize;

            // For this fixed body the length is 6 + 6 = 12, so the exception branch is reached
            // only if the body grew past 65529 bytes.
            if (MinimumReqDataLength + req.Length <= 0xffff)
            {
                commandSize = (ushort)(MinimumReqDataLength + req.Length);
            }
            else
            {
                throw new Exception();
            }


            // The request length goes at offsets 11 and 12, the same place SetData reads the
            // response length from.
            var reqLen = (ushort) commandSize;
            res[11] = BitConverter.GetBytes(reqLen)[0];     /// 要求データ長
            res[12] = BitConverter.GetBytes(reqLen)[1];     /// 要求データ長

            res[13] = BitConverter.GetBytes(0)[0];     /// 監視タイマ
            res[14] = BitConverter.GetBytes(0)[1];     /// 監視タイマ

            res[15] = BitConverter.GetBytes(ReadCommandCode)[0];    /// コマンドコード
            res[16] = BitConverter.GetBytes(ReadCommandCode)[1];    /// コマンドコード

            res[17] = BitConverter.GetBytes(CommandSubCode)[0];     /// サブコマンド
            res[18] = BitConverter.GetBytes(CommandSubCode)[1];     /// サブコマンド

            // The result is 25 bytes: the 19-byte header, then the start address and word count.
            // BitConverter follows host byte order, so on a little-endian host 0x01000000 is sent
            // as 00 00 00 01 and 392 as 88 01.
            return res.Concat(req).ToArray();
        }

        /// <summary>
        /// 送信データから生成した受信データからクラスへのデータセットを行う。
        /// </summary>
        /// <param name="data">受信データ</param>
        /// <returns>設定の成否</returns>
        public override bool SetData(byte[] data)
        {
            // Checked first so that the fixed-offset reads below, which reach byte 14, stay inside
            // the array.
            if (data.Length < MinFrameSize)
            {
                ConetLog.Assert(false, LogTypes.Communication, String.Format("IOLinkPortConfigCommand SetData 解析するコマンドが規定サイズを下回っています size:{0}", data.Length));
                return false;
            }

            UInt16 ftype = BitConverter.ToUInt16(data, 0);
            UInt16 serialNo = BitConverter.ToUInt16(data, 2);
            var networkNo = data[6];
            var stationNo = data[7];
            UInt16 dstprocno = BitConverter.ToUInt16(data, 8);
            var srcNetNo = data[10];
            UInt16 resLen = BitConverter.ToUInt16(data, 11);
            UInt16 endCode = BitConverter.ToUInt16(data, 13);

            // The end code is tested before any header field, so an error reply with a wrong type
            // is still reported as an error.
            if (endCode != 0)
            {
                ConetLog.Assert(false, LogTypes.Communication, "IOLinkParameterCommand SetData エラーが発生しています");
                return false;
            }

            // Below 2 the length would not cover the end code, and the payload size computed next
            // would be negative.
            if (resLen < MinimumResDataLength)
            {
                ConetLog.Assert(false, LogTypes.Communication, String.Format("IOLinkPortConfigCommand SetData 解析するコマンドの応答データが規定サイズを下回っています size:{0}", data.Length));
                return false;
            }

            // The payload length is the smaller of the bytes received after the header and resLen
            // − 2. For a full reply of 799 bytes with resLen 786, both give 784; any extra
            // trailing bytes are dropped.
            int setsize = data.Length - MinFrameSize;
            if (setsize > resLen - MinimumResDataLength)
            {
                // 無駄は切り捨て
                setsize = resLen - MinimumResDataLength;
            }

            byte[] data_ResPortConfig = new byte[setsize];

            for (int i = 0; i < setsize; ++i)
            {
                data_ResPortConfig[i] = data[MinFrameSize + i];
            }

            // The header identity checks come after the copy; a mismatch returns false and leaves
            // the text properties as they were.
            if (ftype != CorrectFType)
            {
                ConetLog.Assert(false, LogTypes.Communication, "IOLinkPortConfigCommand SetData FTypeが違っています");
                return false;
            }


            if (serialNo != 0)
            {
                ConetLog.Assert(false, LogTypes.Communication, "IOLinkPortConfigCommand SetData SerialNoが違っています");
                return false;
            }

            if (networkNo != 0)
            {
                ConetLog.Assert(false, LogTypes.Communication, "IOLinkPortConfigCommand SetData NetNoが違っています");
                return false;
            }

            if (stationNo != 0)
            {
                ConetLog.Assert(false, LogTypes.Communication, "IOLinkPortConfigCommand SetData NodeNoが違っています");
                return false;
            }

            if (dstprocno != 0)
            {
                ConetLog.Assert(false, LogTypes.Communication, "IOLinkPortConfigCommand SetData DstProcNoが違っています");
                return false;
            }

            // Requires exactly 392 words, so a reply where either the received bytes or resLen
            // give fewer bytes fails here.
            if (data_ResPortConfig.Length != 784)
            {
                ConetLog.Assert(false, LogTypes.Communication, String.Format("IOLinkPortConfigCommand SetData サイズ異常 size:{0}", data_ResPortConfig.Length));
                return false;
            }


            // 取得順(高位密)
            ushort[] nums = new ushort[data_ResPortConfig.Length / 2];

            // 読み取り
            for (int i = 0; i < nums.Length; ++i)
            {
                // 取得順(高位密)
                nums[i] = BitConverter.ToUInt16(data_ResPortConfig, 2 * i);
            }

            // The words are read in host order and handed to EZSocketCommandHelper; the field
            // offsets below index the helper's output, not the raw payload.
            byte[] data_ResPortConfigByte = EZSocketCommandHelper.UshortArrayConvertOutputByteArray(nums);

            // Each field is read from its offset up to its first zero byte, scanning at most 112
            // bytes; VendorTextIndex is passed as the count because it equals one field's width.
            VendorName = Encoding.ASCII.GetString(data_ResPortConfigByte, VendorNameIndex, GetTextLength(data_ResPortConfigByte, VendorNameIndex, VendorTextIndex));
            VendorText = Encoding.ASCII.GetString(data_ResPortConfigByte, VendorTextIndex, GetTextLength(data_ResPortConfigByte, VendorTextIndex, VendorTextIndex));
            ProductName = Encoding.ASCII.GetString(data_ResPortConfigByte, ProductNameIndex, GetTextLength(data_ResPortConfigByte, ProductNameIndex, VendorTextIndex));
            ProductID = Encoding.ASCII.GetString(data_ResPortConfigByte, ProductIDIndex, GetTextLength(data_ResPortConfigByte, ProductIDIndex, VendorTextIndex));
            ProductText = Encoding.ASCII.GetString(data_ResPortConfigByte, ProductTextIndex, GetTextLength(data_ResPortConfigByte, ProductTextIndex, VendorTextIndex));
            SerialNumber = Encoding.ASCII.GetString(data_ResPortConfigByte, SerialNumberIndex, GetTextLength(data_ResPortConfigByte, SerialNumberIndex, VendorTextIndex));
            HardwareRevision = Encoding.ASCII.GetString(data_ResPortConfigByte, HardwareRevisionIndex, GetTextLength(data_ResPortConfigByte, HardwareRevisionIndex, VendorTextIndex));

            return true;
        }

        /// <summary>
        /// Overrides only the serial-number overload and does nothing; the parameterless
        /// DummyResponse still runs the empty base version.
        /// </summary>
        public override void DummyResponse(string serialNo)
        {
            // シミュレータ用さぼり実装 不要
            return;
        }

        /// <summary>
        /// 文字列長を取得する
        /// </summary>
        /// <param name="data">データ配列</param>
        /// <param name="index">項目開始位置</param>
        /// <param name="count">項目数</param>
        /// <returns>文字列長</returns>
        private int GetTextLength(byte[] data, int index, int count)
        {
            // Returns the position of the first zero byte within count bytes from index; for
            // example, "ABC" followed by 0 gives 3.
            for (int i = 0; i < count; i++)
            {
                if (data[index + i] == 0)
                {
                    return i;
                }
            }
            // With no zero byte in range the length is 0, so a field that fills all 112 bytes
            // reads as an empty string.
            return 0;
        }

    }
}
