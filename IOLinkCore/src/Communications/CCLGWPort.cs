/*
 * Drives one gateway port through SLMP calls in the EZSocket driver instead of request frames.
 * Port mode and port configuration travel through dual-port memory, at an address built from a
 * per-kind base and a per-port step. Each transfer makes up to 20 attempts, and only one specific
 * error code is retried. ISDU reads and writes go through SLMP ISDU calls and turn device errors
 * into IOLinkException. Process data is read from buffer memory, using offsets and sizes that
 * callers must first place in ProccesDataBitInfo and ProcessDataSize. Most other failures are
 * logged and surface only as a null result or a silent return.
 */
using System;
using System.Text;
using System.Threading;
using IOLinkCore.Commons.Tools;
using IOLinkCore.Communications.Requests;
using Solriro.Drivers.EZSocket;
using EZSocket = Solriro.Drivers.EZSocket;
using IOLinkCore.Communications.Responses;
using AldaTia.Logs;

namespace IOLinkCore.Communications
{
    /// <summary>
    /// CCLGW用ポート情報管理クラス
    /// </summary>
    public class CCLGWPort : GWPortBase
    {
        /// <summary>
        /// ポート設定リクエスト用 バイト数
        /// </summary>
        public const ushort PortConfigLength = 16;
        /// <summary>
        /// ポート設定リクエスト用開始位置
        /// </summary>
        public const uint PortConfigBaseAddress = 234881024;
        /// <summary>
        /// ポートモードリクエスト用開始位置
        /// </summary>
        public const uint PortModeBaseAddress = 218103808;
        /// <summary>
        /// ポートモードリクエスト用 バイト数
        /// </summary>
        public const ushort PortModeLength = 5;

        /// <summary>
        /// プロセスデータ入力情報のカウント
        /// </summary>
        private const uint PDInputsLength = 2;

        /// <summary>
        /// デュアルポートメモリ用ポート番号ベースアドレス
        /// </summary>
        private const uint PortNoBaseAddress = 65536;

        /// <summary>
        /// プロセスデータ開始位置
        /// </summary>
        private const uint ProcessDataStartBit = 4u;

        /// <summary>
        /// エラーコードからエラーインジケータを除く為のマスク
        /// 1111 1101 =0xfd
        /// </summary>
        private const byte ErrorCodeMask = 0xfd;

        /// <summary>
        /// プロセスデータ入力情報 データ格納変数
        /// </summary>
        public CCLGWProcessDataBitInfo[] ProccesDataBitInfo { get; set; } = new CCLGWProcessDataBitInfo[2];

        /// <summary>
        /// プロセスデータ入力情報 データアドレス格納変数
        /// </summary>
        private string readPDInputsRegisterName = string.Empty;

        /// <summary>
        /// 親インスタンス
        /// </summary>
        private CCLGWMaster Parent { get; set; }

        /// <summary>
        /// ポートコンフィグ情報
        /// </summary>
        public PortConfig PortConfig { get; set; }

        /// <summary>
        /// PWIのプロセスデータのサイズ格納変数
        /// </summary>
        public ushort[] ProcessDataSize { get; set; }

        /// <summary>
        /// CCLGWポート情報格納変数生成
        /// </summary>
        /// <param name="parent">親のCCLGWMasterインスタンス</param>
        /// <param name="num">PortNo</param>
        internal CCLGWPort(CCLGWMaster parent, byte num) : base(parent, num)
        {
            // Keeps a typed reference to the master, because every driver call below reads its
            // Cpuinfo, NetworkNo and EZSocketInfo.
            Parent = parent;
            // The register name joins "W", the port number unless it is 0, and "4": port 0 gives
            // "W4" and port 3 gives "W34".
            if (Num == 0)
            {
                readPDInputsRegisterName = "W" + (4).ToString();
            }
            else
            {
                readPDInputsRegisterName = "W" + Num.ToString() + (4).ToString();
            }
        }

        /// <summary>
        /// ポートモードの取得
        /// </summary>
        /// <returns>ポートモードの取得結果</returns>
        public override PortMode GetMode()
        {
            // Stays null on every failure path, so callers get the same null for a driver error,
            // exhausted retries, a wrong-length read or an exception.
            PortMode response = null;
            try
            {
                // For port Num 0 this gives 218103808 | 65536 = 218169344, and each later port
                // adds another 65536.
                uint address = this.GetDualPortMemoryStartAddress(PortModeBaseAddress);
                ushort[] readData = null;
                int writeTryCnt;
                // Makes up to 20 read attempts. A zero code leaves the loop with data, code 0x82c9
                // waits one second and tries again, and any other code gives up at once. A
                // persistent 0x82c9 can therefore block the caller for about 20 seconds.
                for (writeTryCnt = 0; writeTryCnt < 20; writeTryCnt++)
                {
                    ushort code = 0;
                    // Asks for PortModeLength (5) words and gets the driver's status back through
                    // code.
                    readData = EZSocket.EZSocketManager.Instance.SLMP_DualPortMemoryRead(Parent.Cpuinfo,
                                                      address,
                                                      PortModeLength,
                                                      Parent.NetworkNo,
                                                      Parent.EZSocketInfo.StationNo,
                                                      0,
                                                      out code);
                    if (code == 0)
                    {
                        break;
                    }
                    DebugLog.Output("CCLGWPort GetMode SLMP_DualPortMemoryRead is Error Code:0x" + code.ToString("x"), LogLevels.Debug);
                    if (code == 0x82c9)
                    {
                        DebugLog.Output(string.Format("CCLGWPort GetMode SLMP_DualPortMemoryRead is Error Code:0x{0} TryRetry Cnt:{1}"
                                            , code.ToString("x")
                                            , writeTryCnt), LogLevels.Debug);
                        // The one-second pause blocks the calling thread.
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                    else
                    {
                        return response;
                    }
                }
                // The counter reaches 20 only when every attempt hit the retried code, because
                // success breaks out earlier and any other code returns from inside the loop.
                if (writeTryCnt >= 20)
                {
                    DebugLog.Output("CCLGWPort GetMode SLMP_DualPortMemoryRead is TryRetryCount Over", LogLevels.Debug);
                    return response;
                }
                // Covers a zero status that comes back without a data array.
                if (readData == null)
                {
                    DebugLog.Output(string.Format("CCLGWPort GetMode readData is null No:{0}", Num + 1), LogLevels.Debug);
                    return response;
                }
                // The mode body is built only from exactly five words; any other length is
                // rejected.
                if (readData.Length != PortModeLength)
                {
                    DebugLog.Output(string.Format("CCLGWPort GetMode readData is Length Error No:{0} Length = {1}"
                                        , Num + 1
                                        , readData.Length.ToString()), LogLevels.Debug);
                    return response;
                }
                DebugLog.Output("GetMode P:" + (Num + 1) + " Adr:" + address.ToString("X") + " Data:" + DebugLog.UShortCodeToString(readData), LogLevels.Debug);
                byte[] data = ByteConvertTool.GetBytes(readData);
                //SendBodyHeaderSizeを調整するために読み込んだデータをセット
                data[0] = (byte)0x00;
                // GetModeBody and PortMode do the field parsing; this method only fetches and
                // frames the raw block.
                GetModeBody body = new GetModeBody(data);
                response = new PortMode(body);
            }
            catch (Exception ex)
            {
                // Exceptions from the driver or from parsing end here; they are logged and the
                // method returns null.
                DebugLog.OutputException(ex);
            }
            return response;
        }

        /// <summary>
        /// ポートコンフィグ情報をスレーブに設定する
        /// </summary>
        /// <param name="config">ポートコンフィグ情報</param>
        public override void SetPortConfig(PortConfig config)
        {
            try
            {
                // The request is built for the 1-based port number Num + 1, the same numbering
                // used for the memory address and the ISDU calls.
                byte[] data = SetPortConfigRequest.Create(config, (byte)(Num + 1), true);
                uint address = this.GetDualPortMemoryStartAddress(PortConfigBaseAddress);
                //EZSocket.EZSocketManager.Instance.SLMP_DualPortMemoryWriteでアクセス事になるCPU上の書き込み/書き出し領域は一つのWORDが一つのアクセスポイントになる為
                //1バイト単位のデータを送ろうとすると1バイト + 1バイトで2チャンネル必要になる為SLMP_DualPortMemoryWriteで送るパラメータのため変換が必要になる
                byte[] portConfigData = new byte[32];
                Array.Clear(portConfigData, 0, portConfigData.Length);
                // Skips the request's first 4 bytes and takes the next 32, which become the 16
                // words written below. A request shorter than 36 bytes makes BlockCopy throw, and
                // the catch logs it.
                Buffer.BlockCopy(data, 4, portConfigData, 0, 32);
                ushort[] sendData = ByteConvertTool.GetUShort(portConfigData);

                Array.Clear(sendData, 0, sendData.Length);
                sendData = ByteConvertTool.GetUShort(portConfigData);
                DebugLog.Output("CCLGWPort SetPortConfig SLMP_DualPortMemoryWrite dt:" + DebugLog.UShortCodeToString(sendData), LogLevels.Debug);

                int writeTryCnt;
                // Uses the same retry rule as GetMode: success breaks, code 0x82c9 sleeps one
                // second and retries, and any other code returns.
                for (writeTryCnt = 0; writeTryCnt < 20; writeTryCnt++)
                {
                    ushort code = 0;
                    // Writes PortConfigLength (16) words to this port's configuration area.
                    EZSocketManager.Instance.SLMP_DualPortMemoryWrite(Parent.Cpuinfo,
                                                                      address,
                                                                      PortConfigLength,
                                                                      sendData,
                                                                      Parent.NetworkNo,
                                                                      Parent.EZSocketInfo.StationNo,
                                                                      0,
                                                                      out code);
                    if (code == 0)
                    {
                        break;
                    }
                    DebugLog.Output("CCLGWPort SetPortConfig SLMP_DualPortMemoryWrite is Error Code:0x" + code.ToString("x"), LogLevels.Debug);
                    if (code == 0x82c9)
                    {
                        DebugLog.Output(string.Format("CCLGWPort SetPortConfig SLMP_DualPortMemoryWrite is Error Code:0x{0} TryRetry Cnt:{1}"
                                            , code.ToString("x")
                                            , writeTryCnt + 1), LogLevels.Debug);
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                    else
                    {
                        // Returning here leaves PortConfig at its earlier value, as do exhausted
                        // retries and exceptions. The caller gets no signal beyond the log.
                        return;
                    }
                }
                if (writeTryCnt >= 20)
                {
                    DebugLog.Output("CCLGWPort SetPortConfig SLMP_DualPortMemoryWrite is TryRetryCount Over", LogLevels.Debug);
                    return;
                }
                // The cached PortConfig changes only after a write that returned a zero status.
                this.PortConfig = config;
            }
            catch (Exception ex)
            {
                DebugLog.OutputException(ex);
            }
        }

        /// <summary>
        /// スレーブにセットしているポートコンフィグ情報の取得
        /// </summary>
        /// <returns>ポートコンフィグ情報</returns>
        public override PortConfig GetPortConfig()
        {
            PortConfig response = null;
            try
            {
                uint address = this.GetDualPortMemoryStartAddress(PortConfigBaseAddress);
                ushort[] readData = null;
                int writeTryCnt;
                for (writeTryCnt = 0; writeTryCnt < 20; writeTryCnt++)
                {
                    ushort code = 0;
                    // Reads the same 16-word area that SetPortConfig writes, at the same address
                    // and with the same retry rule.
                    readData = EZSocket.EZSocketManager.Instance.SLMP_DualPortMemoryRead(Parent.Cpuinfo,
                                                                                         address,
                                                                                         PortConfigLength,
                                                                                         Parent.NetworkNo,
                                                                                         Parent.EZSocketInfo.StationNo,
                                                                                         0,
                                                                                         out code);
                    if (code == 0)
                    {
                        break;
                    }
                    DebugLog.Output("CCLGWPort GetPortConfig SLMP_DualPortMemoryRead is Error Code:0x" + code.ToString("x"), LogLevels.Debug);
                    if (code == 0x82c9)
                    {
                        DebugLog.Output(string.Format("CCLGWPort GetPortConfig SLMP_DualPortMemoryRead is Error Code:0x{0} TryRetry Cnt:{1}"
                                            , code.ToString("x")
                                            , writeTryCnt), LogLevels.Debug);
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                    else
                    {
                        return response;
                    }
                }
                if (writeTryCnt >= 20)
                {
                    DebugLog.Output("CCLGWPort GetPortConfig SLMP_DualPortMemoryRead is TryRetryCount Over", LogLevels.Debug);
                    return response;
                }
                if (readData == null)
                {
                    DebugLog.Output(string.Format("CCLGWPort GetPortConfig readData is null No:{0}", Num + 1), LogLevels.Debug);
                    return response;
                }
                DebugLog.Output("CCLGWPort GetPortConfig SLMP_DualPortMemoryRead dt:" + DebugLog.UShortCodeToString(readData), LogLevels.Debug);

                // Only an answer of exactly PortConfigLength words is parsed.
                if (readData.Length != PortConfigLength)
                {
                    DebugLog.Output(string.Format("CCLGWPort GetPortConfig readData is Length Error No:{0} Length = {1}"
                                        , Num + 1
                                        , readData.Length.ToString()), LogLevels.Debug);
                    return response;
                }

                byte[] data = ByteConvertTool.GetBytes(readData);
                DebugLog.DOutput("GetConfig P:" + (Num + 1) + " Adr:" + address.ToString("X") + " Data:" + DebugLog.ByteCodeToString(data), LogLevels.Debug);
                //SendBodyHeaderが無いので0x00でつめて調整
                data[0] = (byte)0x00;
                GetPortConfigBody body = new GetPortConfigBody(data);
                // A successful read also refreshes the cached PortConfig, so the cache then
                // reflects what was read back rather than the last value set.
                this.PortConfig = response = new PortConfig(body);
            }
            catch (Exception ex)
            {
                DebugLog.OutputException(ex);
            }
            return response;
        }

        /// <summary>
        /// プロセスデータ入力情報の取得
        /// </summary>
        /// <returns>プロセスデータ入力情報</returns>
        public override byte[] ReadPDInputs()
        {
            byte[] response = null;
            // Checks only the array itself; a missing entry for either direction is caught in
            // GetProcessData.
            if (ProccesDataBitInfo == null)
            {
                DebugLog.Output(string.Format("CCLGWPort ReadPDInputs this.ProccesDataBitInfo is null Num:{0}", Num), LogLevels.Debug);
                return response;
            }
            try
            {
                // Slot 0 is the input side. The null-conditional turns a failed read into a null
                // result.
                response = this.GetProcessData(0)?.ConverData;
            }
            catch (Exception ex)
            {
                DebugLog.OutputException(ex);
            }
            return response;
        }

        /// <summary>
        /// プロセスデータ出力情報の取得
        /// </summary>
        /// <returns>プロセスデータ出力情報</returns>
        public override byte[] ReadPDOutputs()
        {
            byte[] response = null;
            if (ProccesDataBitInfo == null)
            {
                DebugLog.Output(string.Format("CCLGWPort ReadPDOutputs this.ProccesDataBitInfo is null Num:{0}", Num), LogLevels.Debug);
                return null;
            }
            try
            {
                // Slot 1 is the output side, read from the Rww offset instead of the Rwr offset.
                response = this.GetProcessData(1)?.ConverData;
            }
            catch (Exception ex)
            {
                DebugLog.OutputException(ex);
            }
            return response;
        }

        /// <summary>
        /// ISDU遮断：指定したインデクス/サブインデクスからデータを取得します。
        /// </summary>
        /// <param name="index">index</param>
        /// <param name="subindex">sub index</param>
        /// <returns>取得結果</returns>
        public override byte[] Read(int index, int subindex)
        {
            // Index must fit the ushort and subindex the byte sent to the driver. A larger value
            // returns null without any call, while device errors throw, so callers must handle
            // both outcomes.
            if (index > ushort.MaxValue)
            {
                DebugLog.Output("CCLGWPort Read index is OverSize", LogLevels.Debug);
                return null;
            }
            if (subindex > byte.MaxValue)
            {
                DebugLog.Output("CCLGWPort Read subindex is OverSize", LogLevels.Debug);
                return null;
            }
            byte errorCode, errorInfo;
            // The port goes to the driver 1-based, as Num + 1.
            byte[] readData = EZSocket.EZSocketManager.Instance.SLMP_ISDURead(Parent.Cpuinfo,
                                                              (ushort)(Num + 1),
                                                              (ushort)index,
                                                              (byte)subindex,
                                                              Parent.NetworkNo,
                                                              Parent.EZSocketInfo.StationNo,
                                                              0,
                                                              out errorCode,
                                                              out errorInfo);
            // A nonzero value in either error byte counts as failure. The code is masked with 0xfd
            // to clear its second-lowest bit, so 0x83 becomes 0x81; errorInfo is passed on
            // unchanged.
            if ((errorCode != 0) || (errorInfo != 0))
            {
                //エラーコードとマスクの論理積でエラーインジケータのビットを落とす
                throw new IOLinkException(new ErrorBody(new byte[] { (byte)(errorCode & ErrorCodeMask), errorInfo })
                                          , "Failed to Read");
            }
            return readData;
        }

        /// <summary>
        /// ISDU遮断：指定したインデクス/サブインデクスに対し、 データを設定します。
        /// </summary>
        /// <param name="index">index</param>
        /// <param name="subindex">sub index</param>
        /// <param name="value">設定したいデータ</param>
        public override void Write(int index, int subindex, byte[] value)
        {
            // An out-of-range index or subindex returns after a log line only, so the caller
            // cannot tell it apart from a successful write.
            if (index > ushort.MaxValue)
            {
                DebugLog.Output(string.Format("CCLGWPort Write index is OverSize No:{0} Size:{1}", Num + 1, index), LogLevels.Debug);
                return;
            }
            if (subindex > byte.MaxValue)
            {
                DebugLog.Output(string.Format("CCLGWPort Write subindex is OverSize No:{0} Size:{1}", Num + 1, subindex), LogLevels.Debug);
                return;
            }

            byte errorCode, errorInfo;
            // The value bytes go to the driver as they are; their length is not checked here.
            EZSocket.EZSocketManager.Instance.SLMP_ISDUWrite(Parent.Cpuinfo,
                                      (ushort)(Num + 1),
                                      (ushort)index,
                                      (byte)subindex,
                                      value,
                                      Parent.NetworkNo,
                                      Parent.EZSocketInfo.StationNo,
                                      0,
                                      out errorCode,
                                      out errorInfo);
            // Handles errors the same way as Read, with the error code masked in the same way.
            if ((errorCode != 0) || (errorInfo != 0))
            {
                //エラーコードとマスクの論理積でエラーインジケータのビットを落とす
                throw new IOLinkException(new ErrorBody(new byte[] { (byte)(errorCode & ErrorCodeMask), errorInfo })
                                          , "Failed to Write");
            }
        }

        /// <summary>
        /// GWポートにリクエストデータを送る(本クラスにて無効化)
        /// </summary>
        /// <param name="data">リクエストデータ</param>
        protected override void Request(byte[] data)
        {
            // Frames do not go over CC-Link: fail at once instead of waiting for a reply.
            throw new NotSupportedException("CCLGWPort takes no frame requests");
        }

        /// <summary>
        /// 各ポートNoのポートコンフィグ、ポートモードリクエストに必要なアドレスの算出
        /// </summary>
        /// <param name="baseAddress">ポートコンフィグ、ポートモードごとのベースアドレス</param>
        /// <returns>アドレス</returns>
        private uint GetDualPortMemoryStartAddress(uint baseAddress)
        {
            // Ports are spaced 65536 apart (times Num + 1) and combined with the base by bitwise
            // OR. Both bases have their low 24 bits clear, so for port Num 2 the config address is
            // 234881024 | 196608 = 235077632.
            return baseAddress | (PortNoBaseAddress * (uint)(Num + 1));
        }

        /// <summary>
        /// PWI取得用
        /// </summary>
        /// <param name="inOutFlg"></param>
        /// <returns></returns>
        private CCLGWPortProcessData GetProcessData(int inOutFlg)
        {
            // inOutFlg picks slot 0 (input, Rwr offset) or slot 1 (output, Rww offset). The bit
            // info for that slot and ProcessDataSize must both be set, or the result is null.
            CCLGWPortProcessData response = null;
            DebugLog.DStartDebugStopWatch(string.Format("CCLG PDGet Start No:{0} Type:{1}", Num + 1, inOutFlg));
            // This indexing runs outside the try, so with the default two-element array any value
            // other than 0 or 1 throws to the caller; the two callers pass only 0 and 1.
            if (ProccesDataBitInfo[inOutFlg] == null)
            {
                DebugLog.Output(string.Format("CCLGWPort ReadPDInputs this.ProccesDataBitInfo is null Num:{0} IO:{1}", Num, inOutFlg), LogLevels.Debug);
                return response;
            }
            if (ProcessDataSize == null)
            {
                DebugLog.Output(string.Format("CCLGWPort ReadPDInputs this.ProcessDataSize is null No:{0}", Num + 1), LogLevels.Debug);
                return response;
            }
            try
            {
                uint offset = 0;
                if (inOutFlg == 0)
                {
                    offset = Parent.EZSocketInfo.RwrOffsetSizeInfo.Offset;
                }
                else
                {
                    offset = Parent.EZSocketInfo.RwwOffsetSizeInfo.Offset;
                }
                // Rounds half the configured size up: a size of 5 gives 2 + 1 = 3 elements, and a
                // size of 4 gives 2.
                uint readCount = (uint)(ProcessDataSize[inOutFlg] / 2);
                readCount += (uint)(ProcessDataSize[inOutFlg] % 2);
                ulong[] readBuffer = new ulong[readCount];
                // Reads from the master's XyTop area, starting at the side's offset plus
                // ProcessDataStartBit (4) plus the slot's ReadIndex. An offset of 100 with a
                // ReadIndex of 6 starts at 110.
                EZSocket.EZSocketManager.Instance.ReadBufferMemory(Parent.Cpuinfo,
                                                    Parent.EZSocketInfo.XyTop,
                                                    offset + ProcessDataStartBit + (ProccesDataBitInfo[inOutFlg].ReadIndex),
                                                    readCount,
                                                    ref readBuffer);
                DebugLog.DOutputDebugStopWatch(string.Format("CCLG PDGet ReadBufferMemory End No:{0}", Num + 1));

                // CCLGWPortProcessData trims the raw buffer down to this slot's bytes, using the
                // Index in the bit info.
                response = new CCLGWPortProcessData(readBuffer, readCount, ProccesDataBitInfo[inOutFlg]);
                DebugLog.Output("CCLGWPort GetProcessData " + DebugLog.ByteCodeToString(response.ConverData), LogLevels.Debug);
                DebugLog.DOutputDebugStopWatch(string.Format("CCLG PDGet new CCLGWPortProcessData End No:{0}", Num + 1));
            }
            catch (Exception ex)
            {
                // Exceptions from the driver or from the conversion are logged, and null is
                // returned.
                DebugLog.OutputException(ex);
            }

            return response;
        }
    }
}
