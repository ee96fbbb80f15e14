/*
 * Sends one command over an ASCII-framed protocol on a serial port, sharing the per-port
 * connectors in AppManager.Instance.PortList with the Modbus driver. SendCommand opens the port on
 * first use and writes the command's GetData frame. It then reads a nine-byte header and
 * classifies it through GetResponseTypeOf. If the reply is not an error, it reads the rest and
 * passes the whole frame to SetData. Close drops the connector, and DebugPortOpen and
 * DebugPortClose open or close any named port using this instance's serial settings.
 */
using Solriro.Drivers;
using Solriro.Models;
using AldaTia.Logs;
using BelriNor.Drivers.HGT.Command;
using BelriNor.Model.Managers;
using System;
using System.Linq;

namespace BelriNor.Drivers.HGT
{
    /// <summary>
    /// 独自の通信処理を行います。
    /// </summary>
    public class HgSerialPort : IHGComm
    {
        /// <summary>CDC通信クラスで受信に失敗した場合に行われるのリトライ回数</summary>
        private const uint CdcRetryCount = 3;
        private SerialOptions serialOptions;
        /// <summary>コマンド通信を行う対象のコントローラー</summary>
        public int TargetControllerId { get; set; } = int.MaxValue;

        /// <summary>
        /// <see cref="HgSerialPort"/>の新しいインスタンスを初期化します
        /// </summary>
        public HgSerialPort(SerialOptions serialOptions)
        {
            this.serialOptions = serialOptions;
        }

        /// <summary>
        /// 共通通信用のポート情報をクローズ
        /// </summary>
        public void Close()
        {
            // Closes and removes the connector under the shared lock. An entry that is already
            // closed stays listed.
            lock (AppManager.Instance.PortList)
            {
                if ((AppManager.Instance.PortList.ContainsKey(serialOptions.Port)) &&
                    (AppManager.Instance.PortList[serialOptions.Port].IsOpen))
                {
                    AppManager.Instance.PortList[serialOptions.Port].Close();
                    AppManager.Instance.PortList.Remove(serialOptions.Port);
                }
            }
        }

        /// <summary>
        /// Follows the same open sequence as SendCommand but works for any port name and does not
        /// lock PortList. It returns true when the port is already open.
        /// </summary>
        public bool DebugPortOpen(string port)
        {
            //初回オープン時のみ接続試行し、以降は同じインスタンスを使い回す
            if (!AppManager.Instance.PortList.ContainsKey(port))
            {
                AppManager.Instance.PortList.Add(port, new CdcConnector(CdcRetryCount, 8, 3000));
            }

            if (!AppManager.Instance.PortList[port].IsOpen)
            {
                if (!AppManager.Instance.PortList[port].Open(port, serialOptions.Baundrate, serialOptions.DataBit, serialOptions.ParityBit, serialOptions.StopBit))
                {
                    return false;
                }

                //シリアルポートがオープン済みであってもコマンド送信するとResultがTimeOutになることがあるため
                System.Threading.Thread.Sleep(2000);
            }

            return true;
        }
        /// <summary>
        /// Adds an entry if missing so the indexer below finds one, then purges pending bytes and
        /// returns Close's result. A port that is not open reports true.
        /// </summary>
        public bool DebugPortClose(string port)
        {
            //初回オープン時のみ接続試行し、以降は同じインスタンスを使い回す
            if (!AppManager.Instance.PortList.ContainsKey(port))
            {
                AppManager.Instance.PortList.Add(port, new CdcConnector(CdcRetryCount, 8, 3000));
            }

            if (AppManager.Instance.PortList[port].IsOpen)
            {
                AppManager.Instance.PortList[port].ComPurge();
                return AppManager.Instance.PortList[port].Close();
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 指定のコマンドを制御機器へ送信して、戻りをコマンドのプロパティへ設定
        /// </summary>
        public bool SendCommand(CommandBase command)
        {
            try
            {
                // The lock is held for the whole exchange, so this driver and the Modbus driver
                // cannot interleave on a shared port.
                lock (AppManager.Instance.PortList)
                {
                    //初回オープン時のみ接続試行し、以降は同じインスタンスを使い回す
                    if (!AppManager.Instance.PortList.ContainsKey(serialOptions.Port))
                    {
                        AppManager.Instance.PortList.Add(serialOptions.Port, new CdcConnector(CdcRetryCount, 8, 3000));
                    }

                    if (!AppManager.Instance.PortList[serialOptions.Port].IsOpen)
                    {
                        if (!AppManager.Instance.PortList[serialOptions.Port].Open(serialOptions.Port, serialOptions.Baundrate, serialOptions.DataBit, serialOptions.ParityBit, serialOptions.StopBit))
                        {
                            return false;
                        }

                        //シリアルポートがオープン済みであってもコマンド送信するとResultがTimeOutになることがあるため
                        System.Threading.Thread.Sleep(2000);
                    }

                    //コマンドをコントローラーに送信して応答をチェック
                    int retryCount = 3;
                    // Only error responses and rejected data use up one of the three attempts;
                    // timeouts return at once.
                    while (true)
                    {
                        if (retryCount <= 0)
                        {
                            AppManager.Instance.PortList[serialOptions.Port].ComPurge();
                            ConetLog.Assert(false, LogTypes.FILE, "受信処理のリトライ回数が上限に達しました");
                            AppManager.Instance.PortList[serialOptions.Port].Close();
                            return false;
                        }
                        // Each attempt resends the complete frame from GetData, including its
                        // footer.
                        AppManager.Instance.PortList[serialOptions.Port].Write(command.GetData());

                        // The first nine bytes are read alone so GetResponseTypeOf can spot an
                        // error reply before any body is read.
                        byte[] headerBytes = AppManager.Instance.PortList[serialOptions.Port].Read(9);
                        if (headerBytes == null)
                        {
                            AppManager.Instance.PortList[serialOptions.Port].ComPurge();
                            ConetLog.Assert(false, LogTypes.FILE, "通信タイムアウトが発生しました(ヘッダー部)");
                            command.Result = CommandBase.CommandResultTypes.Timeout;
                            AppManager.Instance.PortList[serialOptions.Port].Close();
                            return false;
                        }
                        else if (command.GetResponseTypeOf(headerBytes) == CommandBase.ResponseTypes.Error)
                        {
                            // The rest of an error reply is purged rather than read, so the next
                            // attempt starts from an empty buffer.
                            AppManager.Instance.PortList[serialOptions.Port].ComPurge();
                            command.Result = CommandBase.CommandResultTypes.ErrorResponse;
                            //リトライ回数無視で即返す場合
                            if (command is ComCalibrationExecution)
                            {
                                // Calibration execution commands fail at once instead of being
                                // resent.
                                return false;
                            }
                            retryCount--;
                        }
                        else
                        {
                            // ResponseSize is the whole expected frame, so the body is what
                            // remains after the nine header bytes; a total of 20 leaves 11.
                            byte[] dataBytes = AppManager.Instance.PortList[serialOptions.Port].Read(command.ResponseSize - 9);
                            if (dataBytes == null)
                            {
                                AppManager.Instance.PortList[serialOptions.Port].ComPurge();
                                ConetLog.Assert(false, LogTypes.FILE, "通信タイムアウトが発生しました(データ部)");
                                command.Result = CommandBase.CommandResultTypes.Timeout;
                                AppManager.Instance.PortList[serialOptions.Port].Close();
                                return false;
                            }

                            // SetData receives header and body joined, so offsets such as 6 in the
                            // command classes count from the first header byte.
                            if (command.SetData(headerBytes.Concat(dataBytes).ToArray()))
                            {
                                break;
                            }
                            else
                            {
                                AppManager.Instance.PortList[serialOptions.Port].ComPurge();
                                command.Result = CommandBase.CommandResultTypes.ErrorResponse;
                                //リトライ回数無視で即返す場合
                                if (command is ComCalibrationExecution)
                                {
                                    return false;
                                }
                                retryCount--;
                            }
                        }
                    }

                    // This line is reached only through the break, so OkResponse replaces any
                    // failure Result left by earlier attempts.
                    command.Result = CommandBase.CommandResultTypes.OkResponse;
                    return true;
                }
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.ERROR, LogTypes.FILE, "通信エラー: " + ex.ToString(), 2);
                // A parse failure inside SetData, such as a character that is not hex, ends up
                // here and closes the port without retry.
                AppManager.Instance.PortList[serialOptions.Port].ComPurge();
                command.Result = CommandBase.CommandResultTypes.Exception;
                AppManager.Instance.PortList[serialOptions.Port].Close();
                return false;
            }
        }
    }
}
