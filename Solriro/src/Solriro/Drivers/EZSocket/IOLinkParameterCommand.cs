/*
 * Reads or writes one IO-Link parameter, addressed by Port, Index and SubIndex, and picks the
 * direction from the inherited Code. RD sends subcommand 0x0002, and any other code sends the
 * write subcommand 0x0003 with Data appended. Port, Index, SubIndex, Code and, for a write, Data
 * must be set before GetData. SetData checks the reply header and end code. A read then replaces
 * Data with the returned bytes, while a write keeps Data and records ErrorCode and AdditionalCode
 * from the reply body, so Data serves as both write input and read output. DummyResponse answers
 * from fixed values or ComObject instead of a device.
 */
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using System;
using System.Linq;

namespace Solriro.Drivers.EZSocket
{
    /// <summary>
    /// IOLinkパラメータ
    /// </summary>
    public class IOLinkParameterCommand : EZSCommandBase
    {
        /// <summary>
        /// コマンドコード
        /// </summary>
        const UInt16 CommandCode = 0x5000;

        /// <summary>
        /// IO-Linkパラメータ読込サブコマンド
        /// </summary>
        const UInt16 ReadCommandSubCode = 0x0002;

        /// <summary>
        /// IO-Linkパラメータ書込サブコマンド
        /// </summary>
        const UInt16 WriteCommandSubCode = 0x0003;

        /// <summary>
        /// コマンドの最小応答サイズ
        /// </summary>
        const int MinFrameSize = 15;

        /// <summary>
        /// コマンドの最小要求データ長⇒固定で６
        /// </summary>
        const UInt16 MinimumReqDataLength = 6;

        /// <summary>
        /// レスポンス結果の最小データ長
        /// </summary>
        const UInt16 MinimumResDataLength = 2;

        /// <summary>
        /// 応答時の[読み込みデータ長]部規定サイズ
        /// </summary>
        const int ReadMinResData = 12;

        /// <summary>
        /// 応答時の[読み込み/書き込みデータ数]部規定サイズ
        /// </summary>
        const int WriteMinResData = 10;

        /// <summary>
        /// 規定応答Fタイプ
        /// </summary>
        const ushort CorrectFType = 0xD4;

        /// <summary>
        /// 新規のインスタンスを生成する
        /// </summary>
        public IOLinkParameterCommand()
        {
            // Marks the command for the ISDU transport, unlike the dual-port-memory type used by
            // the device status command.
            CommType = CommTypes.SLMPISDU;
        }

        /// <summary>
        /// ポート番号
        /// </summary>
        public Int32 Port { get; set; }

        /// <summary>
        /// IndexNo.
        /// </summary>
        public UInt16 Index { get; set; }

        /// <summary>
        /// SubIndexNo.
        /// </summary>
        public Byte SubIndex { get; set; }

        /// <summary>
        /// データ
        /// </summary>
        public Byte[] Data { get; set; }

        /// <summary>
        /// 独自プロトコルのデータ部を取得する
        /// </summary>
        /// <returns>送信フレームの独自プロトコル部データ部</returns>
        public override Byte[] GetData()
        {
            Byte[] data, sendData; // 送信データ

            // Only RD takes the read path; every other Code, not just WD, builds a write request.
            if (Code == CommandCodeTypes.RD)
            {
                // The read body is 8 bytes: a count of 1, the one-based port (Port 0 is sent as
                // 1), Index, SubIndex and a zero pad byte, with each 16-bit value in host byte
                // order.
                data = new Byte[]
                {
                    BitConverter.GetBytes((UInt16)1)[0], BitConverter.GetBytes((UInt16)1)[1],
                    BitConverter.GetBytes((UInt16)(Port + 1))[0], BitConverter.GetBytes((UInt16)(Port + 1))[1],
                    BitConverter.GetBytes(Index)[0], BitConverter.GetBytes(Index)[1],
                    SubIndex, 0x00
                };

                // フレーム生成
                sendData = new Byte[] // 送信データ
                {  
                    BitConverter.GetBytes((UInt16)0x54)[0], BitConverter.GetBytes((UInt16)0x54)[1],  // 副ヘッダー
                    BitConverter.GetBytes((UInt16)0x00)[0], BitConverter.GetBytes((UInt16)0x00)[1],  // シリアル番号
                    BitConverter.GetBytes((UInt16)0x00)[0], BitConverter.GetBytes((UInt16)0x00)[1],  // 予約
                    0x00, 0x00, BitConverter.GetBytes((UInt16)0x00)[0], BitConverter.GetBytes((UInt16)0x00)[1], // ネットワーク番号・局番号・要求先ユニットI/O番号
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00                                 // マルチドロップ局番号・要求データ長・監視タイマ・コマンド・サブコマンド
                };

                UInt16 sendLength;
                try
                {
                    // 要求データ長設定
                    if ((MinimumReqDataLength + data.Length) <= 0xFFFF)
                    {
                        // For the 8-byte read body this is 6 + 8 = 14, where the 6 covers the
                        // monitoring timer, command and subcommand after the length field.
                        sendLength = (UInt16)(MinimumReqDataLength + data.Length);
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                finally
                {

                }
                // The length goes at offsets 11–12, after the multidrop byte at 10, and command
                // 0x5000 plus the subcommand fill offsets 15–18.
                sendData[11] = BitConverter.GetBytes(sendLength)[0];
                sendData[12] = BitConverter.GetBytes(sendLength)[1];
                //監視タイマ（0固定）
                sendData[13] = BitConverter.GetBytes((UInt16)0)[0];
                sendData[14] = BitConverter.GetBytes((UInt16)0)[1];

                sendData[15] = BitConverter.GetBytes(CommandCode)[0];//コマンド
                sendData[16] = BitConverter.GetBytes(CommandCode)[1];

                sendData[17] = BitConverter.GetBytes(ReadCommandSubCode)[0];//サブコマンド
                sendData[18] = BitConverter.GetBytes(ReadCommandSubCode)[1];
            }
            else
            {
                // データ生成
                data = new Byte[10];
                // The write body starts with the same eight bytes as a read, followed by the
                // payload length at offsets 8–9 and then the payload itself.
                data[0] = BitConverter.GetBytes((UInt16)1)[0];
                data[1] = BitConverter.GetBytes((UInt16)1)[1];
                data[2] = BitConverter.GetBytes((UInt16)(Port + 1))[0];
                data[3] = BitConverter.GetBytes((UInt16)(Port + 1))[1];
                data[4] = BitConverter.GetBytes(Index)[0];
                data[5] = BitConverter.GetBytes(Index)[1];
                data[6] = SubIndex;
                data[7] = 0x00;
                // Data must be non-null here, and its length is cast to 16 bits before the overall
                // size check below.
                data[8] = BitConverter.GetBytes((UInt16)Data.Length)[0];
                data[9] = BitConverter.GetBytes((UInt16)Data.Length)[1];
                data = data.Concat(Data).ToArray();

                // フレーム生成
                sendData = new Byte[] //送信データ
                {  
                    BitConverter.GetBytes((UInt16)0x54)[0], BitConverter.GetBytes((UInt16)0x54)[1],  // 副ヘッダー
                    BitConverter.GetBytes((UInt16)0x00)[0], BitConverter.GetBytes((UInt16)0x00)[1],  // シリアル番号
                    BitConverter.GetBytes((UInt16)0x00)[0], BitConverter.GetBytes((UInt16)0x00)[1],  // 予約
                    0x00, 0x00, BitConverter.GetBytes((UInt16)0x00)[0], BitConverter.GetBytes((UInt16)0x00)[1], // ネットワーク番号・局番号・要求先ユニットI/O番号
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00                                 // マルチドロップ局番号・要求データ長・監視タイマ・コマンド・サブコマンド
                };

                UInt16 sendLength;
                try
                {
                    // 要求データ長設定
                    if ((MinimumReqDataLength + data.Length) <= 0xFFFF)
                    {
                        // With the 10-byte prefix the length is 16 + Data.Length, so payloads over
                        // 65519 bytes push it past 0xFFFF and reach the throw.
                        sendLength = (UInt16)(MinimumReqDataLength + data.Length);
                    }
                    else
                    {
                        // The empty finally catches nothing, so this plain Exception reaches the
                        // caller of GetData.
                        throw new Exception();
                    }
                }
                finally
                {

                }
                sendData[11] = BitConverter.GetBytes(sendLength)[0];
                sendData[12] = BitConverter.GetBytes(sendLength)[1];
                //監視タイマ（0固定）
                sendData[13] = BitConverter.GetBytes((UInt16)0)[0];
                sendData[14] = BitConverter.GetBytes((UInt16)0)[1];
                sendData[15] = BitConverter.GetBytes(CommandCode)[0];//コマンド
                sendData[16] = BitConverter.GetBytes(CommandCode)[1];

                // Write subcommand 0x0003 takes the place of the read subcommand; the rest of the
                // header matches the read case.
                sendData[17] = BitConverter.GetBytes(WriteCommandSubCode)[0];//サブコマンド
                sendData[18] = BitConverter.GetBytes(WriteCommandSubCode)[1];
            }
            // Read requests come to 19 + 8 = 27 bytes, and writes to 19 + 10 + Data.Length.
            return sendData.Concat(data).ToArray();
        }

        /// <summary>
        /// 取得データより独自プロトコルのデータ部を設定する
        /// </summary>
        /// <param name="data">取得したデータ</param>
        public override Boolean SetData(Byte[] data)
        {
            // データサイズ確認
            if (data.Length < MinFrameSize)
            {
                // ログ出力
                ConetLog.Assert(false, LogTypes.Ethernet, string.Format("IOLinkParameterCommand SetData 解析するコマンドが規定サイズを下回っています size:{0}", data.Length));
                // A short frame fails before Code is consulted, so both directions share this
                // check. Data, ErrorCode and AdditionalCode stay untouched on this and every later
                // false return.
                return false;
            }

            if (Code == CommandCodeTypes.RD)//読み込みコマンド
            {
                //バイト数 2byte　副ヘッダー
                UInt16 ftype = BitConverter.ToUInt16(data, 0);

                //バイト数 2byte　シリアル番号
                UInt16 serailNo = BitConverter.ToUInt16(data, 2);

                //バイト数 2byte　予約⇒未使用
                //---------------------------------------
                //バイト数 1byte　要求先ネットワーク番号
                Byte netNo = data[6];

                //バイト数 1byte　要求先局番号
                Byte nodeNo = data[7];

                //バイト数 2byte　要求先ユニットI/O番号
                UInt16 dstProcNo = BitConverter.ToUInt16(data, 8);

                //--------------------------------------
                //応答データ長   
                UInt16 resLentht = BitConverter.ToUInt16(data, 11);

                //終了コード
                UInt16 alwaysZero = BitConverter.ToUInt16(data, 13);

                // A non-zero end code rejects the reply before the response length is checked or
                // the body copied.
                if (alwaysZero != (ushort)0)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkParameterCommand SetData エラーが発生しています");
                    return false;
                }

                // This guard keeps resLentht - 2 from going negative in the clamp below, which
                // would otherwise give a negative array size.
                if (resLentht < MinimumResDataLength)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, string.Format("IOLinkParameterCommand SetData 解析するコマンドの応答データが規定サイズを下回っています size:{0}", data.Length));
                    return false;
                }

                // The body is what follows the 15-byte header, capped at the response length minus
                // its 2-byte end code; trailing bytes past that are dropped.
                int packetSize = (data.Length - MinFrameSize); //バイト数
                if (packetSize > (resLentht - MinimumResDataLength))
                {
                    packetSize = resLentht - MinimumResDataLength;
                }
                Byte[] resData = new Byte[packetSize]; //応答データ

                //応答データ部の移送
                for (int inc = 0; inc < packetSize; inc++)
                {
                    resData[inc] = data[MinFrameSize + inc];
                }

                //CEF端子台全タイプ共通のエラーチェック
                if (ftype != CorrectFType)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkParameterCommand SetData FTypeが違っています");
                    return false;
                }

                // Like the 0xD4 subheader check above, the reply must carry serial number 0 and
                // zero network, station and unit I/O numbers, matching what GetData sends.
                if (serailNo != 0)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkParameterCommand SetData SerialNoが違っています");
                    return false;
                }

                if (netNo != 0)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkParameterCommand SetData NetNoが違っています");
                    return false;
                }

                if (nodeNo != 0)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkParameterCommand SetData NodeNoが違っています");
                    return false;
                }

                if (dstProcNo != 0)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkParameterCommand SetData DstProcNoが違っています");
                    return false;
                }

                if (resData.Length < ReadMinResData)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, string.Format("IOLinkParameterCommand SetData サイズ異常 size:{0}", resData.Length));
                    return false;
                }

                // The first 12 body bytes are not kept, and the rest becomes Data. For example, a
                // 16-byte body yields a 4-byte Data, and a body of exactly 12 bytes gives an empty
                // array.
                Data = new Byte[resData.Length - ReadMinResData];

                for (int inc = 0; inc < Data.Length; inc++)
                {
                    Data[inc] = resData[ReadMinResData + inc];
                }
            }
            else //書き込みコマンド
            {
                if (data == null)
                {
                    return false;
                }

                // データサイズ確認
                if (data.Length < MinFrameSize)
                {
                    return false;
                }

                //バイト数 2byte　副ヘッダー
                UInt16 ftype = BitConverter.ToUInt16(data, 0);

                //バイト数 2byte　シリアル番号
                UInt16 serailNo = BitConverter.ToUInt16(data, 2);

                //バイト数 2byte　予約⇒未使用
                //---------------------------------------
                //バイト数 1byte　要求先ネットワーク番号
                Byte netNo = data[6];

                //バイト数 1byte　要求先局番号
                Byte nodeNo = data[7];

                //バイト数 2byte　要求先ユニットI/O番号
                UInt16 dstProcNo = BitConverter.ToUInt16(data, 8);

                //--------------------------------------
                //応答データ長   
                UInt16 resLentht = BitConverter.ToUInt16(data, 11);

                //終了コード
                UInt16 alwaysZero = BitConverter.ToUInt16(data, 13);

                if (alwaysZero != (ushort)0)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkParameterCommand SetData エラーが発生しています");
                    return false;
                }

                // Unlike the read branch, a response length below 2 fails here without a log
                // entry.
                if (resLentht < MinimumResDataLength)
                {
                    return false;
                }

                // Same clamp as the read path: the body is capped at resLentht - 2 bytes after the
                // 15-byte header.
                int packetSize = (data.Length - MinFrameSize); //バイト数
                if (packetSize > (resLentht - MinimumResDataLength))
                {
                    packetSize = resLentht - MinimumResDataLength;
                }
                Byte[] resData = new Byte[packetSize]; //応答データ

                //応答データ部の移送
                for (int inc = 0; inc < packetSize; inc++)
                {
                    resData[inc] = data[MinFrameSize + inc];
                }

                //CEF端子台全タイプ共通のエラーチェック
                if (ftype != CorrectFType)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkParameterCommand SetData FTypeが違っています");
                    return false;
                }

                if (serailNo != 0)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkParameterCommand SetData SerialNoが違っています");
                    return false;
                }

                if (netNo != 0)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkParameterCommand SetData NetNoが違っています");
                    return false;
                }

                if (nodeNo != 0)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkParameterCommand SetData NodeNoが違っています");
                    return false;
                }

                if (dstProcNo != 0)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, "IOLinkParameterCommand SetData DstProcNoが違っています");
                    return false;
                }

                if (resData.Length < WriteMinResData)
                {
                    // ログ出力
                    ConetLog.Assert(false, LogTypes.Ethernet, string.Format("IOLinkParameterCommand SetData サイズ異常 size:{0}", resData.Length));
                    return false;
                }

                // Offsets 23 and 24 are body bytes 8 and 9 (15 + 8 and 15 + 9). The 10-byte
                // minimum above means data holds at least 25 bytes, so both reads are in range. A
                // write reply does not change Data.
                ErrorCode = data[24];
                AdditionalCode = data[23];
            }

            // Reaching here means a read has replaced Data, or a write has stored its two codes.
            return true;
        }

        /// <summary>
        /// ダミーシーケンスの場合にレスポンスを生成する
        /// </summary>
        /// <param name="serialNo">機番</param>
        public override void DummyResponse(string serialNo)
        {
            // Reads are answered from fixed values for three parameters and from ComObject
            // otherwise, writes are handed to ComObject, and any other code does nothing.
            if (Code == CommandCodeTypes.RD)
            {
                // バス電圧
                if (Index == 0x0000 && SubIndex == 0x05)
                {
                    // Index 0x0000 matches only with SubIndex 0x05; any other subindex of it falls
                    // through to ComObject.
                    Data = new Byte[] { 0x11 };
                }
                // 自動ズレアクティブ時間
                else if (Index == 0x00A3)
                {
                    // Index 0x00A3 matches for any SubIndex; the four host-order bytes of 100 are
                    // passed to ByteHelper.Reverse with true, and the result becomes Data.
                    byte[] wk = BitConverter.GetBytes((UInt32)100);
                    Data = ByteHelper.Reverse(wk, true);
                }
                // 測定値ズレアクティブ時間
                else if (Index == 0x00A4)
                {
                    // Same as above with the value 50, for index 0x00A4 under any SubIndex.
                    byte[] wk = BitConverter.GetBytes((UInt32)50);
                    Data = ByteHelper.Reverse(wk, true);
                }
                else
                {
                    // ComObject is addressed with the one-based port, the same value GetData puts
                    // on the wire.
                    Data = ComObject.Instance.GetScLg2CEFPortParameter(serialNo, (Port + 1), Index, SubIndex);
                }
            }
            else if (Code == CommandCodeTypes.WD)
            {
                // A write hands Data to ComObject under the one-based port, Index and SubIndex,
                // leaving Data itself unchanged.
                ComObject.Instance.SetScLg2CEFPortParameter(serialNo, (Port + 1), Index, SubIndex, Data);
            }
        }
    }
}
