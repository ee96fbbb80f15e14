/*
 * Sends one command over Modbus RTU on a serial port and stores the reply in that command. Each
 * port's connector lives in the shared AppManager.Instance.PortList dictionary. SendCommand
 * creates and opens it on first use while holding a lock on that dictionary, and Close closes and
 * removes it. A request is the command's Modbus header, its optional data section and a CRC. The
 * reply is read as a three-byte header, then a remainder sized by the command, which is
 * CRC-checked and handed to SetDataSection. Every failure sets command.Result; some are retried up
 * to three times, while timeouts end the call at once.
 */
using Solriro.Drivers;
using Solriro.Models;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using BelriNor.Drivers.HGT.Command;
using BelriNor.Model.Managers;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace BelriNor.Drivers.HGT
{
    /// <summary>
    /// Modbus RTU方式での通信処理を行います。
    /// </summary>
    public class HGModbusRtuComm : IHGComm
    {
        /// <summary>CDC通信クラスで受信に失敗した場合に行われるリトライ回数</summary>
        private const uint CdcRetryCount = 3;
        /// <summary>シリアル通信で使用するパラメーター一式</summary>
        private readonly SerialOptions serialOptions;

        /// <summary>このコントローラーから見た通信先のユニットID</summary>
        /// <remarks>このユニットIDで対象のユニットを判断するため、誤っていると応答が返ってきません。</remarks>
        private readonly byte unitId;
        /// <summary>コマンド通信を行う対象のコントローラー</summary>
        public int TargetControllerId { get; set; } = int.MaxValue;

        /// <summary>
        /// <see cref="HGModbusRtuComm"/> クラスの新しいインスタンスを作成します。
        /// </summary>
        /// <param name="serialOptions">シリアル通信で使用するパラメーター一式</param>
        public HGModbusRtuComm(SerialOptions serialOptions)
        {
            this.serialOptions = serialOptions;
            // Only the low 8 bits of DeviceAddress are kept. The value is assigned to each
            // command's UnitId before its header is built.
            this.unitId = (byte)serialOptions.DeviceAddress;
        }

        /// <summary>
        /// 共通通信用のポート情報を表す <see cref="CdcConnector"/> クラスのインスタンスを閉じます。
        /// </summary>
        public void Close()
        {
            // Locks the same dictionary as SendCommand, so closing waits for any exchange that
            // holds the lock.
            lock (AppManager.Instance.PortList)
            {
                // A connector that exists but is already closed stays in the list, and the next
                // SendCommand reopens it rather than creating a new one.
                if ((AppManager.Instance.PortList.ContainsKey(serialOptions.Port)) &&
                    (AppManager.Instance.PortList[serialOptions.Port].IsOpen))
                {
                    AppManager.Instance.PortList[serialOptions.Port].Close();
                    AppManager.Instance.PortList.Remove(serialOptions.Port);
                }
            }
        }

        /// <summary>
        /// 指定のコマンドをコントローラーへ送信して、戻りをコマンドのプロパティへ設定
        /// </summary>
        public bool SendCommand(CommandBase command)
        {
            try
            {
                // The whole request and reply happen inside this single dictionary lock, so
                // exchanges on all ports run one at a time.
                lock (AppManager.Instance.PortList)
                {
                    //初回オープン時のみ接続試行し、以降は同じインスタンスを使い回す
                    if (!AppManager.Instance.PortList.ContainsKey(serialOptions.Port))
                    {
                        // There is one connector per port name, shared with anything else that
                        // looks it up in PortList, including HgSerialPort.
                        AppManager.Instance.PortList.Add(serialOptions.Port, new CdcConnector(CdcRetryCount, 8, 3000));
                    }

                    if (!AppManager.Instance.PortList[serialOptions.Port].IsOpen)
                    {
                        if (!AppManager.Instance.PortList[serialOptions.Port].Open(serialOptions.Port, serialOptions.Baundrate, serialOptions.DataBit, serialOptions.ParityBit, serialOptions.StopBit))
                        {
                            // A failed open returns false before Result is assigned, so Result
                            // keeps its previous value.
                            return false;
                        }

                        //シリアルポートがオープン済みであってもコマンド送信するとResultがTimeOutになることがあるため
                        Thread.Sleep(2000);
                    }

                    //コマンドをコントローラーに送信して応答をチェック
                    int retryCount = 3;
                    // retryCount drops only on exception responses, CRC errors and SetDataSection
                    // failures. Timeouts and thrown exceptions leave at once.
                    while (true)
                    {
                        // After three counted failures the buffer is purged and the port closed.
                        // Result still holds the last failure, for example CRCError.
                        if (retryCount <= 0)
                        {
                            AppManager.Instance.PortList[serialOptions.Port].ComPurge();
                            ConetLog.Assert(false, LogTypes.FILE, "受信処理のリトライ回数が上限に達しました");
                            AppManager.Instance.PortList[serialOptions.Port].Close();
                            return false;
                        }

                        //データ部を取得
                        byte[] data = command.GetDataSection();

                        //Modbusコマンド部を作る
                        command.UnitId = this.unitId;
                        // UnitId is assigned on every attempt, just before the header is built
                        // from the command.
                        byte[] modbusCommandBytes = command.CreateModbusCommandHeader();

                        //データ部があれば連結して、最終コマンド部に
                        if (data != null)
                        {
                            // Reads get null from GetDataSection, so their packet is the header
                            // alone, while writes append the register bytes.
                            modbusCommandBytes = modbusCommandBytes.Concat(data).ToArray();
                        }

                        //CRC算出して、ModbusRTUのコマンドパケットを完成
                        byte[] crc = CRCHelper.GetCRCModbus(modbusCommandBytes, 0, modbusCommandBytes.Length, 0xFFFF);
                        // The Modbus CRC-16 starts from 0xFFFF, covers every byte built so far,
                        // and is appended as the last two bytes.
                        byte[] thisCommandBytes = modbusCommandBytes.Concat(crc).ToArray();

                        //準備できたら送信
                        AppManager.Instance.PortList[serialOptions.Port].Write(thisCommandBytes);

                        //ヘッダー分を受信
                        var headerBytes = AppManager.Instance.PortList[serialOptions.Port].Read(3);

                        //ヘッダー最初の２バイトは期待しているコマンドIDとコマンド要求エラーID
                        //基本的に送信コマンドIDと同じとなるので、ここでチェック
                        if (headerBytes == null)
                        {
                            // A missing header counts as a timeout: there is no retry, and the
                            // port is closed so the next call reopens it.
                            AppManager.Instance.PortList[serialOptions.Port].ComPurge();
                            ConetLog.Print(AldaTia.Logs.LogLevels.ERROR, AldaTia.Logs.LogTypes.FILE, "通信タイムアウトが発生", 2);
                            command.Result = CommandBase.CommandResultTypes.Timeout;
                            AppManager.Instance.PortList[serialOptions.Port].Close();
                            return false;
                        }
                        else if (headerBytes[1] == (thisCommandBytes[1] + 0x80))
                        {//要求コード + 0x80 はModbusの異常レスポンスの仕様
                         //ヘッダー３バイト目がコントローラーの返しているエラーコード
                            switch (headerBytes[2])
                            {
                                // thisCommandBytes[1] is the function code, so a failed read
                                // (0x03) answers 0x83. Codes 1 to 4 are the standard Modbus
                                // exception codes; any other code becomes ErrorResponse.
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
                            // Purging drops leftover bytes of the error reply before the next
                            // attempt resends the whole packet.
                            AppManager.Instance.PortList[serialOptions.Port].ComPurge();
                            ConetLog.Print(AldaTia.Logs.LogLevels.ERROR, AldaTia.Logs.LogTypes.FILE, "例外レスポンス: " + command.Result.ToString(), 2);
                            //リトライ回数無視で即返す場合
                            if (command is ComCalibrationExecution)
                            {
                                // Calibration execution commands are never resent after an
                                // exception response, a CRC error or rejected data.
                                return false;
                            }
                            retryCount--;
                        }
                        else
                        {
                            //コマンドの種類に応じたレスポンスサイズを取得
                            uint responseSize = command.GetResponseSize(headerBytes);

                            //まずはヘッダー分受け取ってから、そのあとにデータを受け取る
                            byte[] responseDataBytes = AppManager.Instance.PortList[serialOptions.Port].Read(responseSize);

                            // responseSize includes the two CRC bytes, since the check below reads
                            // the last two bytes of the frame and the copy further down subtracts
                            // 2.
                            if (responseDataBytes == null)
                            {
                                AppManager.Instance.PortList[serialOptions.Port].ComPurge();
                                ConetLog.Print(AldaTia.Logs.LogLevels.ERROR, AldaTia.Logs.LogTypes.FILE, "通信タイムアウトが発生", 2);
                                command.Result = CommandBase.CommandResultTypes.Timeout;
                                AppManager.Instance.PortList[serialOptions.Port].Close();
                                return false;
                            }

                            //ヘッダーと本体を結合して最後にCRCをチェック
                            byte[] responseBytes = new byte[headerBytes.Length + responseDataBytes.Length];
                            // Header and body are joined because the CRC covers the whole frame,
                            // starting from the unit ID.
                            Buffer.BlockCopy(headerBytes, 0, responseBytes, 0, headerBytes.Length);
                            Buffer.BlockCopy(responseDataBytes, 0, responseBytes, headerBytes.Length, responseDataBytes.Length);

                            //CRC計算して受信データと比較
                            byte[] comparisonCrc = CRCHelper.GetCRCModbus(responseBytes, 0, responseBytes.Length - 2, 0xFFFF);
                            // For example, with a 3-byte header and a 4-byte body, the CRC is
                            // computed over bytes 0–4 and compared with bytes 5 and 6.
                            if (responseBytes[responseBytes.Length - 2] != comparisonCrc[0] ||
                                responseBytes[responseBytes.Length - 1] != comparisonCrc[1])
                            {
                                AppManager.Instance.PortList[serialOptions.Port].ComPurge();
                                command.Result = CommandBase.CommandResultTypes.CRCError;
                                //リトライ回数無視で即返す場合
                                if (command is ComCalibrationExecution)
                                {
                                    return false;
                                }
                                retryCount--;
                                // continue goes back to the retry check, and the full packet is
                                // resent.
                                continue;
                            }

                            //CRCを除いたデータ部を取り出して
                            byte[] comprisonResponseBytes = new byte[responseSize - 2];
                            // Only the body minus its final two CRC bytes is passed on; the three
                            // header bytes are not included.
                            Buffer.BlockCopy(responseDataBytes, 0, comprisonResponseBytes, 0, comprisonResponseBytes.Length);

                            //コマンドに戻り値を設定して
                            if (command.SetDataSection(comprisonResponseBytes))
                            {
                                // Success leaves the loop. Result becomes OkResponse only after
                                // this point, replacing any failure recorded by earlier attempts.
                                break;
                            }
                            else
                            {
                                // A false from SetDataSection counts as a failed attempt, just
                                // like a CRC error.
                                AppManager.Instance.PortList[serialOptions.Port].ComPurge();
                                command.Result = CommandBase.CommandResultTypes.ErrorResponse;
                                ConetLog.Print(AldaTia.Logs.LogLevels.ERROR, AldaTia.Logs.LogTypes.FILE, "SetDataSectionで想定外の受信バイトが発生", 2);
                                //リトライ回数無視で即返す場合
                                if (command is ComCalibrationExecution)
                                {
                                    return false;
                                }
                                retryCount--;
                            }
                        }
                    }

                    command.Result = CommandBase.CommandResultTypes.OkResponse;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the connector or from a command's conversion ends the call
                // with Result Exception and a closed port, with no retry.
                ConetLog.Print(AldaTia.Logs.LogLevels.ERROR, AldaTia.Logs.LogTypes.FILE, "通信エラー: " + ex.ToString(), 2);
                AppManager.Instance.PortList[serialOptions.Port].ComPurge();
                command.Result = CommandBase.CommandResultTypes.Exception;
                AppManager.Instance.PortList[serialOptions.Port].Close();
                return false;
            }
        }

        /// <summary>
        /// 通信している生データをコンソール出力
        /// </summary>
        [Conditional("DEBUG")]
        static void ConsoleWriteLine(byte[] communication)
        {
            // Conditional("DEBUG") removes calls to this method from non-DEBUG builds. The bytes
            // are printed as ASCII text.
            Console.WriteLine(System.Text.Encoding.ASCII.GetString(communication));
        }
    }
}
