/*
 * Sends Modbus RTU request frames and checks the replies, over serial ports shared by every
 * HLGModbusRtuComm instance. A static dictionary maps each port name to one HLGModbusRtuPort, and
 * a connector is shut only when no instance with a recorded successful exchange remains.
 * SendCommand creates the entry under the dictionary lock, then holds that entry's lock for the
 * whole exchange. It uses the instance status to open, reuse or reject the port, then waits a
 * baud-dependent gap. It writes the frame with unit ID and CRC, reads a 3-byte head and then the
 * rest, and verifies the CRC before passing the bytes to the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solriro.Drivers;
using Solriro.Types;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using BelriNor.Drivers.HLG.Command;
using Solriro.Models;
using System.Diagnostics;
using System.Threading;

namespace BelriNor.Drivers.HLG
{
    /// <summary>
    /// Wraps one CdcConnector and tracks the comm instances whose last exchange on it succeeded;
    /// HLGModbusRtuComm locks on an instance of this class to serialize all traffic on one port.
    /// </summary>
    public class HLGModbusRtuPort
    {
        private CdcConnector cdcConnector;
        /// <summary>
        /// Filled by SendCommand on success and emptied by Close and the failure paths; being a
        /// set, repeated Add of the same comm keeps one entry, and HLGModbusRtuComm.Close shuts the
        /// connector only when this is empty.
        /// </summary>
        private HashSet<object> connectingComms = new HashSet<object>();

        public HLGModbusRtuPort(CdcConnector cdcConnector)
        {
            this.cdcConnector = cdcConnector;
        }

        public bool ExistConnectingComms { get { return connectingComms.Count != 0; } }
        public bool IsOpen { get { return cdcConnector.IsOpen; } }

        public void AddConnectingComms(HLGModbusRtuComm comm)
        {
            connectingComms.Add(comm);
        }

        public void  RemoveConnectingComms(HLGModbusRtuComm comm)
        {
            // Removing a comm that is not in the set changes nothing.
            if(connectingComms.Contains(comm))
            {
                connectingComms.Remove(comm);
            }
        }

        public void Close()
        {
            cdcConnector.Close();
        }

        public bool Open(string portName, Solriro.Types.ConetEnums.Baudrates baudrate, Solriro.Types.ConetEnums.DataBits dataBit, Solriro.Types.ConetEnums.ParityBits parityBit, Solriro.Types.ConetEnums.StopBits stopBit)
        {
            return cdcConnector.Open(portName, baudrate, dataBit, parityBit, stopBit);
        }

        public bool ChangeTimeout(UInt32 timeout)
        {
            return cdcConnector.ChangeTimeout(timeout);
        }
        /// <summary>
        /// Write, Read, ComPurge and ChangeTimeout forward to the connector unchanged; SendCommand
        /// treats a null result from Read as a timeout.
        /// </summary>
        public bool Write(byte[] writeData)
        {
            return cdcConnector.Write(writeData);
        }
        public bool ComPurge()
        {
            return cdcConnector.ComPurge();
        }
        public byte[] Read(UInt32 readSize)
        {
            return cdcConnector.Read(readSize);
        }

        /// <summary>
        /// SendCommand uses this to decide whether a connector that another instance opened can be
        /// shared with this instance's line settings.
        /// </summary>
        public bool ComSettingsEqual(Solriro.Types.ConetEnums.Baudrates baudrate, Solriro.Types.ConetEnums.DataBits dataBit, Solriro.Types.ConetEnums.ParityBits parityBit, Solriro.Types.ConetEnums.StopBits stopBit)
        {
            return cdcConnector.ComSettingsEqual(baudrate, dataBit, parityBit, stopBit);
        }
    }

    /// <summary>
    /// One instance per device address; several instances with the same Port string share one
    /// HLGModbusRtuPort and take turns under its lock.
    /// </summary>
    public class HLGModbusRtuComm : IHLGComm, IDisposable
    {
        #region Variable declaration

        // CDCデフォルト値
        private const uint CdcTimeout = 3000;   // タイムアウトは3s
        /// <summary>
        /// Passed with CdcTimeout to each new CdcConnector; CdcTimeout is also the value
        /// SendCommand compares command.CdcTimeout against in the Disconnected case.
        /// </summary>
        private const uint CdcRetryCount = 3;
        // SerialOptions
        private readonly SerialOptions serialOptions;
        // CDC接続状態(主に再接続に使用)
        private RTUConnectionStatus status;
        // 一文字当たりのビット数
        private readonly int bitLengthPerCharacter = 11;
        //　秒をミリ秒にする係数
        private readonly int secToMSecCoeffi = 1000;
        //　データ部の最大バイト数
        private readonly int dataBitsMaxLength = 1968;
        // 共通ポート情報　(ポート名　→　ポート情報) ポート情報 //備考 ドライバー内すべてのインスタンスで操作できる
        private static Dictionary<string, HLGModbusRtuPort> ports = new Dictionary<string, HLGModbusRtuPort>();

        /// <summary>
        /// SendCommand writes this into byte 0 of every frame, replacing whatever the command put
        /// there.
        /// </summary>
        private readonly byte unitId;

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="serialOptions"></param>
        public HLGModbusRtuComm(SerialOptions serialOptions)
        {
            // status is not set here, so it starts at its default, Creating (0), and the first
            // SendCommand opens or reuses the port.
            this.serialOptions = serialOptions;
            this.unitId = (byte)this.serialOptions.DeviceAddress;
        }

        /// <summary>
        /// 状態
        /// </summary>
        public enum RTUConnectionStatus
        {
            /// <summary>
            /// 通信準備中
            /// </summary>
            Creating = 0,

            /// <summary>
            /// 接続中(このあとパートナーの応答確認に成功したらConnectedにする)
            /// </summary>
            Connecting,

            /// <summary>
            /// 接続完了
            /// </summary>
            Connected,

            /// <summary>
            /// 未接続 (このあとパートナーの応答確認に失敗したらDisconnectedにする)
            /// </summary>
            Disconnected
        }

        // 宛先無線機との接続確認を行ったかフラグ
        public bool IsCheckedForConnectionToSameUnit { get; set; }

        /// <summary>
        /// 切断状態のタイムアウト時間を算出
        /// </summary>
        /// <returns>タイムアウト[msec]</returns>
        private uint TimeoutDisconnectedMSec
        {
            // Computes 1968 / baud × 1000 ms and doubles it, rounding up: at 9600 bps that is 205
            // ms × 2 = 410 ms; at 230400 bps 8.54 ms × 2 = 17.08, giving 18 ms.
            get
            {
                double baudRate = 0;



                switch (serialOptions.Baundrate)
                {
                    case ConetEnums.Baudrates.Br9600bps:
                        baudRate = 9600.0;
                        break;

                    case ConetEnums.Baudrates.Br19200bps:
                        baudRate = 19200.0;
                        break;

                    case ConetEnums.Baudrates.Br38400bps:
                        baudRate = 38400.0;
                        break;

                    case ConetEnums.Baudrates.Br115200bps:
                        baudRate = 115200.0;
                        break;

                    case ConetEnums.Baudrates.Br230400bps:
                        baudRate = 230400.0;
                        break;

                    default:
                        LogPrint(LogLevels.Error, "HL-G2仕様上に存在しない通信速度が設定されている。設計上あり得ない。");
                        break;
                }

                double timeMsec = dataBitsMaxLength / baudRate * secToMSecCoeffi;

                return Convert.ToUInt32(Math.Ceiling(timeMsec * 2));
            }
        }

        /// <summary>
        /// 切断
        /// </summary>
        public void Close()
        {
            // Holding the dictionary lock keeps other instances from adding or removing this entry
            // while this one decides whether to drop it.
            lock (ports)
            {
                if (ports.ContainsKey(serialOptions.Port))
                {
                    lock (ports[serialOptions.Port])
                    {
                        ports[serialOptions.Port].RemoveConnectingComms(this);
                        // The connector is closed and the entry removed only when no other comm
                        // still has a successful exchange recorded; if the connector is already
                        // closed the entry stays and the next SendCommand reopens it.
                        if (!ports[serialOptions.Port].ExistConnectingComms && ports[serialOptions.Port].IsOpen)
                        {
                            ports[serialOptions.Port].Close();
                            ports.Remove(serialOptions.Port);
                        }
                    }
                }

                // Status and the flag are reset even when no entry exists, so the next SendCommand
                // goes through the Disconnected branch and reopens the port itself.
                status = RTUConnectionStatus.Disconnected;
                IsCheckedForConnectionToSameUnit = false;
            }
        }

        /// <summary>
        /// コマンドを送信
        /// </summary>
        /// <param name="command">送信するコマンド</param>
        /// <returns>true:正常応答 false:異常応答</returns>
        public bool SendCommand(CommandBase command)
        {
            // Declared outside the try so the catch block can log whatever was sent and received
            // before the exception.
            byte[] sendBytes = null;
            byte[] recvBytes = null;
            try
            {
                // Only creation of the entry is under the dictionary lock; the exchange below
                // holds the per-port lock, so instances on different ports do not wait for each
                // other.
                lock (ports)
                {
                    // 共通ポートに指定ポートのポートがなければ生成
                    if (!ports.ContainsKey(serialOptions.Port))
                    {
                        // 指定ポートのポートを共通ポートへ登録
                        ports.Add(serialOptions.Port, new HLGModbusRtuPort(new CdcConnector(CdcRetryCount, 8, CdcTimeout)));
                    }
                }

                // 共通ポートの指定ポート使用開始
                lock (ports[serialOptions.Port])
                {
                    // ステータスが未接続なのでステータスを接続準備中へ遷移
                    if (!ports[serialOptions.Port].IsOpen && status != RTUConnectionStatus.Disconnected)
                    {
                        // A closed port with status Connected or Connecting, for example after
                        // another instance closed it on a timeout, goes back to Creating so it is
                        // reopened below; Disconnected keeps its own reopening path.
                        status = RTUConnectionStatus.Creating;
                    }

                    // Timeout for this exchange; only the Disconnected branch may replace it.
                    var commandTimeout = command.CdcTimeout;

                    switch (status)
                    {
                        // 接続準備中
                        case RTUConnectionStatus.Creating:

                            // すでに接続中。
                            // 自身の通信条件と相違なければ接続中に遷移
                            // 相違していれば相違ない通信条件で新規接続
                            if (ports[serialOptions.Port].IsOpen)
                            {
                                // An open port with different line settings is closed even if
                                // other instances use it, then reopened below with this instance's
                                // settings; with equal settings the open connector is reused as
                                // is.
                                if (!IsComSettingsEqual(serialOptions))
                                {
                                    ports[serialOptions.Port].Close();
                                }
                                else break;
                            }

                            // 接続失敗したら未接続に遷移
                            if (!ports[serialOptions.Port].Open(serialOptions.Port, serialOptions.Baundrate, serialOptions.DataBit, serialOptions.ParityBit, serialOptions.StopBit))
                            {
                                status = RTUConnectionStatus.Disconnected;
                                IsCheckedForConnectionToSameUnit = false;
                                // Failure paths also drop this comm from the port's set, so it no
                                // longer stops another instance's Close from shutting the
                                // connector.
                                ports[serialOptions.Port].RemoveConnectingComms(this);
                                return false;
                            }
                            break;

                        // 接続中
                        case RTUConnectionStatus.Connecting:

                            // 接続中のため、このメソッドを抜け、処理自体行わない。
                            return false;

                        // 接続完了
                        case RTUConnectionStatus.Connected:

                            // 相違していたら、未接続へ遷移
                            if (ports[serialOptions.Port].IsOpen && !IsComSettingsEqual(serialOptions))
                            {
                                // Unlike Creating, this leaves the mismatched port open for the
                                // instance using it and just returns false; the next call takes
                                // the Disconnected branch.
                                status = RTUConnectionStatus.Disconnected;
                                IsCheckedForConnectionToSameUnit = false;
                                ports[serialOptions.Port].RemoveConnectingComms(this);
                                return false;
                            }
                            break;

                        // 未接続
                        case RTUConnectionStatus.Disconnected:

                            // 他通信条件と相違　→　未接続へ遷移
                            if (ports[serialOptions.Port].IsOpen && !IsComSettingsEqual(serialOptions))
                            {
                                // While another instance holds the port with different settings, a
                                // Disconnected comm keeps returning false without touching the
                                // port.
                                status = RTUConnectionStatus.Disconnected;
                                IsCheckedForConnectionToSameUnit = false;
                                ports[serialOptions.Port].RemoveConnectingComms(this);
                                return false;
                            }

                            // 他通信条件相違なく接続中、もしくは新規接続に成功
                            if ((ports[serialOptions.Port].IsOpen || ports[serialOptions.Port].Open(serialOptions.Port,
                                     serialOptions.Baundrate, serialOptions.DataBit, serialOptions.ParityBit,
                                     serialOptions.StopBit)))
                            {
                                // コマンドのタイムアウトに規定値が入っている場合はデフォルト値を長めにとる。
                                if (command.CdcTimeout == CdcTimeout)
                                {
                                    // At 9600 bps this replaces the 3000 ms default with 410 ms
                                    // (see TimeoutDisconnectedMSec); a command that set any other
                                    // timeout keeps it.
                                    commandTimeout = TimeoutDisconnectedMSec;
                                }
                            }
                            else
                            {
                                // 何らかの理由で接続失敗
                                status = RTUConnectionStatus.Disconnected;
                                IsCheckedForConnectionToSameUnit = false;
                                ports[serialOptions.Port].RemoveConnectingComms(this);
                                return false;
                            }
                            break;

                        default:
                            LogPrint(LogLevels.Error, "未定義の接続状態");
                            break;
                    }

                    // タイムアウト値の変更に失敗し、かつステータスが未接続のときはfalse
                    if (!ports[serialOptions.Port].ChangeTimeout(commandTimeout) && status == RTUConnectionStatus.Disconnected)
                    {
                        // A failed timeout change aborts only in Disconnected status; in every
                        // other status the exchange continues anyway.
                        IsCheckedForConnectionToSameUnit = false;
                        return false;
                    }

                    // パートナーへの送信間隔を取る
                    TakeInterval();

                    // コマンド発行
                    var cmdData = command.GetData();
                    cmdData[0] = unitId;
                    // CRC over the whole frame, seeded with ushort.MaxValue; its two bytes are
                    // appended after the data in the order the helper returns them, the same order
                    // checked on receive.
                    var generatedCrc = CRCHelper.GetCRCModbus(cmdData, 0, cmdData.Length, ushort.MaxValue);
                    sendBytes = cmdData.Concat(generatedCrc).ToArray();
                    ports[serialOptions.Port].Write(sendBytes);

                    // 返答取得
                    var recvHead = ports[serialOptions.Port].Read(3);
                    // The head is unit ID, function code and one more byte, which is the byte
                    // count for function codes 01 to 04 or the exception code in an error reply.
                    recvBytes = recvHead;

                    // エラー発生時に受信データがnullになることがあたり
                    if (recvHead == null)
                    {
                        // A missing head counts as a timeout: the input is purged and the shared
                        // connector closed, so other instances on this port find it closed on
                        // their next call.
                        ports[serialOptions.Port].ComPurge();
                        LogPrint(LogLevels.Error, "通信タイムアウトが発生", sendBytes, recvBytes);
                        command.Result = CommandBase.CommandResultTypes.Timeout;
                        ports[serialOptions.Port].Close();
                        status = RTUConnectionStatus.Disconnected;
                        IsCheckedForConnectionToSameUnit = false;
                        ports[serialOptions.Port].RemoveConnectingComms(this);
                        return false;
                    }

                    // 異常応答が返ってきてるかテスト
                    if (recvHead[1] == sendBytes[1] + 0x80)
                    {
                        // An exception reply echoes the function code plus 0x80, e.g. 0x83 for a
                        // 0x03 request; the third byte picks the result, and unlisted codes map to
                        // ErrorResponse.
                        switch (recvHead[2])
                        {
                            case 0x01:
                                command.Result = CommandBase.CommandResultTypes.FunctionCodeError;
                                break;
                            case 0x02:
                                command.Result = CommandBase.CommandResultTypes.DataAddressError;
                                break;
                            case 0x03:
                                command.Result = CommandBase.CommandResultTypes.DataValueError;
                                break;
                            case 0x04:
                                command.Result = CommandBase.CommandResultTypes.CommandNotPossible;
                                break;
                            default:
                                command.Result = CommandBase.CommandResultTypes.ErrorResponse;
                                break;
                        }
                        // Reads the two CRC bytes that end an exception reply so they are not left
                        // for the next exchange; their value is not checked.
                        var dummyRecvData = ports[serialOptions.Port].Read(2);
                        ports[serialOptions.Port].ComPurge();
                        LogPrint(LogLevels.Error, "例外レスポンス: " + command.Result.ToString(), sendBytes, recvBytes);
                        // An exception reply leaves status and the port as they are.
                        return false;
                    }

                    // For a read of 4 registers the head ends with byte count 8, so 8 data bytes
                    // plus 2 CRC bytes follow; see GetResponseSize.
                    var recvBody = ports[serialOptions.Port].Read(GetResponseSize(recvHead));
                    if (recvBody == null)
                    {
                        ports[serialOptions.Port].ComPurge();
                        LogPrint(LogLevels.Error, "通信タイムアウトが発生", sendBytes, recvBytes);
                        command.Result = CommandBase.CommandResultTypes.Timeout;
                        ports[serialOptions.Port].Close();
                        status = RTUConnectionStatus.Disconnected;
                        IsCheckedForConnectionToSameUnit = false;
                        ports[serialOptions.Port].RemoveConnectingComms(this);
                        return false;
                    }

                    // 受信完了したデータを一つのバイト配列に格納
                    recvBytes = new byte[recvHead.Length + recvBody.Length];
                    Buffer.BlockCopy(recvHead, 0, recvBytes, 0, recvHead.Length);
                    Buffer.BlockCopy(recvBody, 0, recvBytes, recvHead.Length, recvBody.Length);

                    // データ化け等を考慮し、CRCチェック
                    var generatedCRCRecv = CRCHelper.GetCRCModbus(recvBytes, 0, (ushort)(recvBytes.Length - 2), ushort.MaxValue);
                    // Recomputes the CRC over all but the last two bytes and compares each byte; a
                    // mismatch purges the input but keeps the port open and status unchanged.
                    if (recvBytes[recvBytes.Length - 2] != generatedCRCRecv[0] ||
                        recvBytes[recvBytes.Length - 1] != generatedCRCRecv[1])
                    {
                        ports[serialOptions.Port].ComPurge();
                        command.Result = CommandBase.CommandResultTypes.CRCError;
                        return false;
                    }

                    // コマンドの文言チェック+成功応答か
                    if (!command.SetData(recvBytes))
                    {
                        // SetData rejects content the command does not expect; this is reported as
                        // ErrorResponse, again without closing the port.
                        ports[serialOptions.Port].ComPurge();
                        command.Result = CommandBase.CommandResultTypes.ErrorResponse;
                        LogPrint(LogLevels.Error, "SetDataで想定外の受信バイトが発生", sendBytes, recvBytes);
                        return false;
                    }

                    // Only this path reaches Connected and records the comm in the port's set,
                    // which then keeps other instances' Close from shutting the shared connector.
                    status = RTUConnectionStatus.Connected;
                    command.Result = CommandBase.CommandResultTypes.OkResponse;

                    ports[serialOptions.Port].AddConnectingComms(this);

                    return true;
                }
            }
            catch (Exception e)
            {
                // The catch closes the connector but keeps the dictionary entry, so the next
                // SendCommand reopens it.
                LogPrint(LogLevels.Error, "通信エラー: " + e.ToString(), sendBytes, recvBytes);
                command.Result = CommandBase.CommandResultTypes.Exception;
                if (ports.ContainsKey(serialOptions.Port))
                {
                    lock (ports[serialOptions.Port])
                    {
                        ports[serialOptions.Port].Close();
                        status = RTUConnectionStatus.Disconnected;
                        IsCheckedForConnectionToSameUnit = false;

                        ports[serialOptions.Port].RemoveConnectingComms(this);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Same as Close: the connector stays open while other instances on the port remain
        /// recorded.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        // 再接続したいために使用しているだけで意味はあまりない
        public void Init()
        {
            // Closes as above, then sets Creating instead of Disconnected, so the next SendCommand
            // reuses an open port with matching settings or reopens it.
            Close();
            status = RTUConnectionStatus.Creating;
        }

        /// <summary>
        /// Calls to this method are removed unless DEBUG is defined; type 1 prefixes [S], type 2
        /// prefixes [R], and any other value prints the hex alone.
        /// </summary>
        [Conditional("DEBUG")]
        private static void ConsoleWriteLine(byte[] communication, int type = 0)
        {
            switch (type)
            {
                case 1:
                    Console.WriteLine("[S] " + BitConverter.ToString(communication));
                    break;
                case 2:
                    Console.WriteLine("[R] " + BitConverter.ToString(communication));
                    break;
                default:
                    Console.WriteLine(BitConverter.ToString(communication));
                    break;
            }

        }

        /// <summary>
        /// 応答サイズ算出
        /// </summary>
        /// <param name="recvHead">応答ヘッダ(ユニットID～下2byte以外)</param>
        /// <returns>応答サイズ</returns>
        private uint GetResponseSize(byte[] recvHead)
        {
            // recvHead[1] is the function code; the result is how many bytes follow the 3-byte
            // head, including the 2 CRC bytes.
            switch (recvHead[1])
            {
                case 0x01:
                case 0x02:
                    // 機能コード　：　01,02
                    return (uint)(recvHead[2]) + 2;
                case 0x03:
                case 0x04:
                    // 機能コード　：　03,04
                    return (uint)(recvHead[2]) + 2;
                case 0x05:
                case 0x06:
                case 0x10:
                    // 機能コード　：　06, 10
                    return 5;
                default:
                    // Other codes read nothing more, so the CRC check then runs on the 3-byte head
                    // alone.
                    return 0;
            }
        }

        // データ送信前、パートナーへの布石
        private void TakeInterval()
        {
            // A fixed 1.75 ms is added at 38400 bps and above; the two slower rates use 4.5
            // character times only.
            double takeTimeMsec = 0.0;     // Toff時間を除いて処理時間として取る時間
            uint baudRate = 0;
            double characterCount = 0.0;

            switch (serialOptions.Baundrate)
            {
                case ConetEnums.Baudrates.Br9600bps:
                    baudRate = 9600;
                    characterCount = 4.5;
                    break;

                case ConetEnums.Baudrates.Br19200bps:
                    baudRate = 19200;
                    characterCount = 4.5;
                    break;

                case ConetEnums.Baudrates.Br38400bps:
                    baudRate = 38400;
                    characterCount = 1.0;
                    takeTimeMsec = 1.75;
                    break;

                case ConetEnums.Baudrates.Br115200bps:
                    baudRate = 115200;
                    characterCount = 1.0;
                    takeTimeMsec = 1.75;
                    break;

                case ConetEnums.Baudrates.Br230400bps:
                    baudRate = 230400;
                    characterCount = 1.0;
                    takeTimeMsec = 1.75;
                    break;

                default:
                    LogPrint(LogLevels.Error, "HL-G2仕様上に存在しない通信速度が設定されている。設計上あり得ない。");
                    break;
            }

            // Worked values: at 9600 bps 11 × 4.5 / 9600 × 1000 = 5.16 ms, slept as 6 ms; at 38400
            // bps 0.29 + 1.75 = 2.04 ms, slept as 3 ms; at 115200 bps 1.85 ms, slept as 2 ms.
            takeTimeMsec += CalcDelayTimeMsec(baudRate, characterCount);

            var takeTimeMsecCeiling = (int)(Math.Ceiling(takeTimeMsec));

            // Sleeps while holding the per-port lock, so the gap also delays other instances
            // waiting on this port.
            System.Threading.Thread.Sleep(takeTimeMsecCeiling);
        }

        /// <summary>
        /// 送信間隔時間を計算
        /// </summary>
        /// <returns>送信間隔[msec]</returns>
        private double CalcDelayTimeMsec(uint baudrate, double characterCount)
        {
            // Bits per character times characters gives bits, divided by baud gives seconds, times
            // 1000 gives ms; the 11 bits per character are fixed whatever the configured data,
            // parity and stop bits.
            return bitLengthPerCharacter * characterCount / baudrate * secToMSecCoeffi;
        }


        /// <summary>
        ///  設定している通信条件と現在の接続中通信条件が等しくなるか (存在しない場合にfalseを返す)
        /// </summary>
        /// <returns>結果</returns>
        private bool IsComSettingsEqual(SerialOptions options)
        {
            // SendCommand calls this only after it has created the entry for options.Port.
            return ports[options.Port].ComSettingsEqual(options.Baundrate, options.DataBit, options.ParityBit, options.StopBit);
        }

        private void LogPrint(LogLevels level, string message, byte[] sendBytes = null, byte[] recvBytes = null)
        {
            // Frames are appended as hyphen-separated hex, e.g. " [S] 01-03-00-00", and omitted
            // when null.
            string sendStr = sendBytes == null ? string.Empty : " [S] " + BitConverter.ToString(sendBytes);
            string recvStr = recvBytes == null ? string.Empty : " [R] " + BitConverter.ToString(recvBytes);

            ConetLog.Print(level, LogTypes.ComDrivers, message + sendStr + recvStr, 3);
        }
    }
}
