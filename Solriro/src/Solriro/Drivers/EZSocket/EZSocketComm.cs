/*
 * Relays SLMP-style frames from EZSCommandBase commands to a CC-Link station through
 * EZSocketManager and builds a reply frame for the command. SLMP_DualPortMemory reads the command
 * code and subcode from the request header. It dispatches dual port memory reads and writes or
 * ISDU reads and writes, then wraps the result in a response frame. CPUBufferMemory reads or
 * writes CPU buffer memory named by the request text. Both methods need the CPU information of the
 * station passed to the constructor, and both report failure as false.
 */
using System;
using System.Linq;
using AldaTia.Logs;
using Solriro.Models;

namespace Solriro.Drivers.EZSocket
{
    /// <summary>
    /// Carries EZSCommandBase commands to one station (EZSocketOptions) through EZSocketManager:
    /// GetData gives the request, the reply goes to SetData.
    /// </summary>
    public class EZSocketComm
    {
        #region 定数
        private const ushort DualPortMemoryRead = 0x0613;
        private const ushort DualPortMemoryWrite = 0x1613;
        private const ushort Isdu = 0x5000;
        private const ushort IsduWriteSubCode = 0x0003;
        /// <summary>SLMP 要求の要求データの位置 (ヘッダ 19 バイトの後)</summary>
        private const int RequestDataIndex = 19;
        #endregion

        private readonly EZSocketOptions options;

        public EZSocketComm(EZSocketOptions options)
        {
            this.options = options;
        }

        /// <summary>
        /// Gets the station given to the constructor
        /// </summary>
        public EZSocketOptions Option
        {
            get { return this.options; }
        }

        /// <summary>
        /// SLMP フレームのコマンド (二重ポートメモリ読出し 0x0613・書込み 0x1613、ISDU 0x5000) を局に送り、
        /// 応答フレームをコマンドに設定する。
        /// </summary>
        public bool SLMP_DualPortMemory(EZSCommandBase command)
        {
            var cpu = this.options?.CPUINFO;
            if (cpu == null)
            {
                ConetLog.Assert(false, LogTypes.Communication, "EZSocketComm CPU情報がありません");
                return false;
            }

            var request = command.GetData();
            // The code and subcode are read in BitConverter (machine) byte order, two bytes each,
            // from header offsets 15 and 17.
            var code = BitConverter.ToUInt16(request, 15);
            var subCode = BitConverter.ToUInt16(request, 17);
            var networkNo = this.options.CCSlaveInfo?.networkNo ?? 0;
            var stationNo = this.options.StationNum;
            var unitIO = this.options.XyTop;
            byte[] responseData;
            // endCode starts at 0 and only the dual port memory calls set it. ISDU replies
            // therefore always carry end code 0 and report ISDU errors inside the data instead.
            ushort endCode = 0;

            switch (code)
            {
                case DualPortMemoryRead:
                    {
                        // The request data holds a 4-byte address followed by a 2-byte word count.
                        var address = BitConverter.ToUInt32(request, RequestDataIndex);
                        var words = BitConverter.ToUInt16(request, RequestDataIndex + 4);
                        var data = EZSocketManager.Instance.SLMP_DualPortMemoryRead(cpu, address, words, networkNo, stationNo, unitIO, out endCode);
                        if (data == null)
                        {
                            return false;
                        }
                        // Each returned word becomes two bytes in BitConverter order, so 2 words
                        // give 4 response bytes.
                        responseData = data.SelectMany(x => BitConverter.GetBytes(x)).ToArray();
                        break;
                    }
                case DualPortMemoryWrite:
                    {
                        var address = BitConverter.ToUInt32(request, RequestDataIndex);
                        var words = BitConverter.ToUInt16(request, RequestDataIndex + 4);
                        var data = new ushort[words];
                        // Copies at most the bytes the request actually holds after the address
                        // and count; if it carries fewer than words * 2, the tail of data stays
                        // zero.
                        Buffer.BlockCopy(request, RequestDataIndex + 6, data, 0, Math.Min(words * 2, request.Length - RequestDataIndex - 6));
                        EZSocketManager.Instance.SLMP_DualPortMemoryWrite(cpu, address, words, data, networkNo, stationNo, unitIO, out endCode);
                        // A write reply carries no data, only the end code.
                        responseData = new byte[0];
                        break;
                    }
                case Isdu:
                    {
                        // 要求データ: 個数(2) ポート(2) インデックス(2) サブインデックス(1) 予約(1) [書込み: 長さ(2) データ]
                        var port = BitConverter.ToUInt16(request, RequestDataIndex + 2);
                        var index = BitConverter.ToUInt16(request, RequestDataIndex + 4);
                        var subIndex = request[RequestDataIndex + 6];
                        byte errorCode, errorInfo;
                        byte[] value = new byte[0];
                        // Subcode 0x0003 selects a write; any other subcode with code 0x5000 is
                        // handled as a read.
                        if (subCode == IsduWriteSubCode)
                        {
                            // Skipping 10 bytes passes over the 8 fixed bytes and the 2-byte
                            // length, so value is every remaining byte of the request.
                            value = request.Skip(RequestDataIndex + 10).ToArray();
                            EZSocketManager.Instance.SLMP_ISDUWrite(cpu, port, index, subIndex, value, networkNo, stationNo, unitIO, out errorCode, out errorInfo);
                        }
                        else
                        {
                            value = EZSocketManager.Instance.SLMP_ISDURead(cpu, port, index, subIndex, networkNo, stationNo, unitIO, out errorCode, out errorInfo) ?? new byte[0];
                            // A read result gets a 2-byte length prefix: a 3-byte value becomes 5
                            // bytes, and a null result becomes a zero length alone. The reply then
                            // echoes the first 8 request data bytes, then errorInfo before
                            // errorCode.
                            value = BitConverter.GetBytes((ushort)value.Length).Concat(value).ToArray();
                        }
                        // 応答データ: 要求の 8 バイト、詳細コード(1)、エラーコード(1)、[読出し: 長さ(2) データ]
                        responseData = request.Skip(RequestDataIndex).Take(8).Concat(new byte[] { errorInfo, errorCode }).Concat(subCode == IsduWriteSubCode ? new byte[0] : value).ToArray();
                        break;
                    }
                default:
                    ConetLog.Assert(false, LogTypes.Communication, $"EZSocketComm 未対応のコマンドです code:{code:X4}");
                    return false;
            }

            // 応答フレーム: 副ヘッダ 0xD4、応答データ長 (終了コード + データ)、終了コード、データ
            var response = new byte[15 + responseData.Length];
            // The frame is 15 header bytes plus the data. Bytes 2 to 10 stay zero, and the length
            // at 11 counts the 2-byte end code plus the data. A dual port read of 2 words gives a
            // 19-byte frame with length 6.
            BitConverter.GetBytes((ushort)0xD4).CopyTo(response, 0);
            BitConverter.GetBytes((ushort)(2 + responseData.Length)).CopyTo(response, 11);
            BitConverter.GetBytes(endCode).CopyTo(response, 13);
            responseData.CopyTo(response, 15);
            return command.SetData(response);
        }

        /// <summary>
        /// CPU のバッファメモリ (GetData のデバイス名) を WordSize ワード読み出す、または Data を書き込む。
        /// </summary>
        public bool CPUBufferMemory(EZSCommandBase command)
        {
            var cpu = this.options?.CPUINFO;
            if (cpu == null || !EZSocketManager.Instance.EZSocketOpen(cpu))
            {
                ConetLog.Assert(false, LogTypes.Communication, "EZSocketComm オープンに失敗しました");
                return false;
            }

            var device = System.Text.Encoding.ASCII.GetString(command.GetData());
            var isIQR = cpu.SeriesType == EZSocketWrapper.SeriesType.IQR;
            if (command.Code == EZSCommandBase.CommandCodeTypes.Read)
            {
                ulong[] data = null;
                // A non-zero return from the block read counts as failure, and the command is left
                // unchanged.
                if (EZSocketManager.Instance.EZDeviceBlockReadDirect(isIQR, (uint)command.WordSize, device, ref data, false) != 0)
                {
                    return false;
                }
                return command.SetData(data);
            }

            // Any code other than Read is handled as a write. A command that is not a
            // CPUBufferMemoryCommand, or that has no Data, writes an empty block.
            var bytes = (command as CPUBufferMemoryCommand)?.Data ?? new byte[0];
            var words = new ulong[(bytes.Length + 1) / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Bytes are packed two per word, low byte first, each word in the low 16 bits of a
                // ulong: {0x12, 0x34, 0x56} gives 0x3412 and 0x0056.
                words[i / 2] |= (ulong)bytes[i] << (8 * (i % 2));
            }
            return EZSocketManager.Instance.EZDeviceBlockWriteDirect(isIQR, device, ref words, false) == 0;
        }
    }
}
