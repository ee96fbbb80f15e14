/*
 * Sends one Modbus ASCII request per SendCommand call and fills the command from the reply. The
 * serial connector is shared by port name through AppManager.Instance.PortList. The command
 * supplies its header, data section and expected response size. This class adds the unit id and
 * LRC and hex-encodes the frame between ':' and CR LF. It reads a 7-character prefix and then the
 * rest, and checks the LRC before handing the data back through SetDataSection. All port work runs
 * under a lock on PortList, so every caller sharing that dictionary is serialized, and Close drops
 * the connector for every user of the port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Solriro.Drivers;
using Solriro.Models;
using AldaTia.Logs;
using BelriNor.Drivers.HGT.Command;
using BelriNor.Model.Managers;

namespace BelriNor.Drivers.HGT
{
    /// <summary>
    /// ModbusASCII通信クラス
    /// </summary>
   public class HGModbusAsciiComm : IHGComm
    {
    /// <summary>
    /// CDCリトライ回数
    /// </summary>
    private const UInt32 CdcRetryCount = 3;

    /// <summary>
    /// シリアルオプション
    /// </summary>
    private readonly SerialOptions serialOptions;

    /// <summary>
    /// Slave ID
    /// </summary>
    private readonly byte unitId;

    /// <summary>
    /// Referenceポート番号
    /// </summary>
    public int TargetControllerId { get; set; } = int.MaxValue;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="serialOptions">シリアルオプションデータ</param>
    public HGModbusAsciiComm(SerialOptions serialOptions)
    {
      this.serialOptions = serialOptions;
      // The byte cast keeps only the low 8 bits of DeviceAddress under default unchecked
      // arithmetic, so an address of 257 becomes unit id 1.
      this.unitId = (byte)this.serialOptions.DeviceAddress;
    }

    /// <summary>
    /// 通信クローズ
    /// </summary>
    public void Close()
    {
      // Locks the same dictionary as SendCommand, so a connector is not closed in the middle of an
      // exchange.
      lock (AppManager.Instance.PortList)
      {
        if (AppManager.Instance.PortList.ContainsKey(this.serialOptions.Port)
             && AppManager.Instance.PortList[this.serialOptions.Port].IsOpen)
        {
          // Closing and removing the entry makes the next SendCommand on this port create and open
          // a fresh connector. A connector that exists but is already closed stays in the
          // dictionary.
          AppManager.Instance.PortList[this.serialOptions.Port].Close();
          AppManager.Instance.PortList.Remove(this.serialOptions.Port);
        }
      }

    }

    /// <summary>
    /// コマンド送信
    /// </summary>
    /// <param name="command">コマンド</param>
    /// <returns>結果</returns>
    public bool SendCommand(CommandBase command)
    {
        try
        {
            // The whole exchange holds this lock, including the 2 s wait after opening, so
            // requests on every port wait for one another.
            lock (AppManager.Instance.PortList)
            {
                if (!AppManager.Instance.PortList.ContainsKey(this.serialOptions.Port))
                {
                    // One connector per port name is created on first use and reused by every
                    // instance that targets the same port.
                    AppManager.Instance.PortList.Add(
                        this.serialOptions.Port,
                        new CdcConnector(CdcRetryCount, 8, 3000));
                }

                if (!AppManager.Instance.PortList[this.serialOptions.Port].IsOpen)
                {
                    // Opened with this instance's serial settings. If another instance opened the
                    // port first, its settings stay in effect.
                    if (!AppManager.Instance.PortList[this.serialOptions.Port].Open(
                        this.serialOptions.Port,
                        this.serialOptions.Baundrate,
                        this.serialOptions.DataBit,
                        this.serialOptions.ParityBit,
                        this.serialOptions.StopBit))
                    {
                        // CDC通信を確立できない
                        return false;
                    }

                    // USB通信開通直後は通信できないので待つ
                    Thread.Sleep(2000);
                }

                // Counts failed attempts for exception replies, LRC mismatches and rejected data.
                // After three such failures the next pass purges and closes the port and returns
                // false, leaving the last error in command.Result. Timeouts and thrown exceptions
                // are not retried.
                int retryCount = 3;
                while (true)
                {
                    if (0 >= retryCount)
                    {
                        AppManager.Instance.PortList[this.serialOptions.Port].ComPurge();
                        // リトライしても正常に通信できないので通信エラー
                        ConetLog.Assert(false, LogTypes.APPLICATION, "受信処理のリトライ回数が上限に達しました");
                        AppManager.Instance.PortList[this.serialOptions.Port].Close();
                        return false;
                    }

                    // コマンド作る
                    var dataSection = command.GetDataSection();
                    command.UnitId = this.unitId;
                    var communication = command.CreateModbusCommandHeader();
                    if (dataSection != null)
                    {
                        communication = communication.Concat(dataSection).ToArray();
                    }

                    // The LRC covers every binary byte of header and data, computed before hex
                    // encoding. It is appended as one byte, so it becomes the last two hex
                    // characters sent.
                    var lrc = this.CalculateLrc(communication, 0, communication.Length);
                    var lrccommunication = communication.Concat(new byte[] { lrc }).ToArray();

                    // 送信データ作成
                    var convertStr = BitConverter.ToString(lrccommunication).Replace("-", string.Empty).ToCharArray();
                    // The length is one ':' plus two uppercase hex characters per byte plus CR LF.
                    // A 7-byte frame with its LRC gives 14 characters and a 17-byte buffer.
                    var sendData = new byte[convertStr.Length + 1 + 2];
                    sendData[0] = (byte)':';
                    int i = 1;
                    foreach (var c in convertStr)
                    {
                        sendData[i] = (byte)c;
                        ++i;
                    }

                    sendData[sendData.Length - 2] = 0x0D;
                    sendData[sendData.Length - 1] = 0x0A;

                    // 送信
                    AppManager.Instance.PortList[this.serialOptions.Port].Write(sendData);

                    // 例外が発生した場合は小さいサイズのパケット
                    var readData = AppManager.Instance.PortList[this.serialOptions.Port].Read(7);
                    // Read(7) takes the ':' and the first three reply bytes as six hex characters.
                    // A null result counts as a timeout, which closes the port and returns without
                    // retry.
                    if (readData == null)
                    {
                        AppManager.Instance.PortList[this.serialOptions.Port].ComPurge();
                        ConetLog.Print(LogLevels.ERROR, LogTypes.APPLICATION, "通信タイムアウトが発生", 2);
                        command.Result = CommandBase.CommandResultTypes.Timeout;
                        AppManager.Instance.PortList[this.serialOptions.Port].Close();
                        return false;
                    }

                    // でもっかいByteに変える
                    var convertedString = System.Text.Encoding.ASCII.GetString(readData);
                    readData = new byte[3];
                    // Substring starts at 1 to skip the ':'. Each pair of hex characters becomes
                    // one byte, so "01" "83" "02" gives 0x01, 0x83, 0x02.
                    readData[0] = (byte)Convert.ToInt32(convertedString.Substring(1, 2), 16);
                    readData[1] = (byte)Convert.ToInt32(convertedString.Substring(3, 2), 16);
                    readData[2] = (byte)Convert.ToInt32(convertedString.Substring(5, 2), 16);

                    // 通信が例外なら送信コマンドの先頭は128足されてる
                    if (readData[1] == lrccommunication[1] + 128)
                    {
                        // This branch is taken when the reply's second byte is the request's
                        // second byte plus 128, for example 0x03 answered by 0x83. The third byte
                        // is then the exception code, and codes other than 1 to 4 map to
                        // ErrorResponse.
                        switch (readData[2])
                        {
                            case 0x1:
                                command.Result = CommandBase.CommandResultTypes.FunctionCodeError;
                                break;
                            case 0x2:
                                command.Result = CommandBase.CommandResultTypes.DataAddressError;
                                break;
                            case 0x3:
                                command.Result = CommandBase.CommandResultTypes.DataValueError;
                                break;
                            case 0x4:
                                command.Result = CommandBase.CommandResultTypes.CommandNotPossible;
                                break;
                            default:
                                command.Result = CommandBase.CommandResultTypes.ErrorResponse;
                                break;
                        }

                        AppManager.Instance.PortList[this.serialOptions.Port].ComPurge();
                        ConetLog.Print(LogLevels.ERROR, LogTypes.APPLICATION, "例外レスポンス: " + command.Result.ToString(), 2);
                        // Calibration commands are never resent after an exception reply. They
                        // fail at once with the mapped result.
                        if (command is ComCalibrationExecution)
                        {
                            return false;
                        }

                        // Other commands rebuild and resend the request, and the rest of this
                        // reply is not read here.
                        retryCount--;
                        continue;
                    }

                    // 受信パケットサイズ決める
                    var recvByteSize = command.GetResponseSize(readData);

                    // 残りのデータ部分を受信
                    var body = AppManager.Instance.PortList[this.serialOptions.Port].Read((uint)(recvByteSize * 2));
                    // Twice recvByteSize characters were requested because each byte arrives as
                    // two hex digits. A null body is a timeout, handled like the first one.
                    if (body == null)
                    {
                        AppManager.Instance.PortList[this.serialOptions.Port].ComPurge();
                        ConetLog.Print(LogLevels.ERROR, LogTypes.APPLICATION, "通信タイムアウトが発生", 2);
                        command.Result = CommandBase.CommandResultTypes.Timeout;
                        AppManager.Instance.PortList[this.serialOptions.Port].Close();
                        return false;
                    }

                    var convertedBodyString = System.Text.Encoding.ASCII.GetString(body);
                    // Only recvByteSize - 1 bytes are decoded from the front of the characters, so
                    // the last two characters read stay undecoded. With recvByteSize 6, 12
                    // characters are read and 5 bytes decoded.
                    body = new byte[recvByteSize - 1];
                    for (int index = 0; index < recvByteSize - 1; index++)
                    {
                        body[index] = (byte)Convert.ToInt32(convertedBodyString.Substring(index * 2, 2), 16);
                    }

                    // 受信したデータ部分と判定部分をBuffer.BlockCopyで結合して改めてLRCチェックする
                    byte[] recvByte = new byte[readData.Length + body.Length];
                    System.Buffer.BlockCopy(readData, 0, recvByte, 0, readData.Length);
                    System.Buffer.BlockCopy(body, 0, recvByte, readData.Length, body.Length);
                    // The reassembled frame is the 3 prefix bytes followed by the decoded body, so
                    // its final byte is the received LRC. The LRC of all bytes before it must
                    // equal that byte.
                    var lrcValue = this.CalculateLrc(recvByte, 0, recvByte.Length - 1);
                    if (recvByte[recvByte.Length - 1] != lrcValue)
                    {
                        AppManager.Instance.PortList[this.serialOptions.Port].ComPurge();
                        command.Result = CommandBase.CommandResultTypes.LRCError;

                        if (command is ComCalibrationExecution)
                        {
                            return false;
                        }

                        retryCount--;
                        continue;
                    }

                    // SetDataで必要ないFunctionCode部分LRC部分を取り除く
                    dataSection = new byte[recvByteSize - 2];
                    // Copying recvByteSize - 2 bytes from a body of recvByteSize - 1 bytes leaves
                    // out its final LRC byte.
                    System.Buffer.BlockCopy(body, 0, dataSection, 0, dataSection.Length);

                    // True ends the loop with OkResponse. False counts as a failed attempt, and
                    // the loop runs again even without a continue.
                    if (command.SetDataSection(dataSection))
                    {
                        break;
                    }
                    else
                    {
                        AppManager.Instance.PortList[this.serialOptions.Port].ComPurge();
                        command.Result = CommandBase.CommandResultTypes.ErrorResponse;
                        ConetLog.Print(LogLevels.ERROR, LogTypes.APPLICATION, "SetDataSectionで想定外の受信バイトが発生", 2);
                        if (command is ComCalibrationExecution)
                        {
                            return false;
                        }
                        retryCount--;
                    }
                }

                command.Result = CommandBase.CommandResultTypes.OkResponse;
                return true;
            }
        }
        catch (Exception ex)
        {
            // Any exception during the exchange ends the call with Result Exception after purging
            // and closing the port. It is not retried.
            ConetLog.Print(LogLevels.ERROR, LogTypes.APPLICATION, "通信エラー: " + ex.ToString(), 2);
            AppManager.Instance.PortList[this.serialOptions.Port].ComPurge();
            command.Result = CommandBase.CommandResultTypes.Exception;
            AppManager.Instance.PortList[this.serialOptions.Port].Close();
            return false;
        }
    }

        /// <summary>
        /// バイト列送受信処理
        /// </summary>
        /// <param name="communication">送受信バイト列</param>
        [Conditional("DEBUG")]
    private static void ConsoleWriteLine(byte[] communication)
    {
      // Calls to this method are compiled only when DEBUG is defined. The bytes are printed once
      // as ASCII text and once as dash-separated hex.
      Console.WriteLine(System.Text.Encoding.ASCII.GetString(communication));
      Console.WriteLine(BitConverter.ToString(communication));
    }

    /// <summary>
    /// LRCの計算
    /// </summary>
    /// <param name="data">Byte列</param>
    /// <param name="index">開始地点</param>
    /// <param name="size">サイズ</param>
    /// <returns>LRC値</returns>
    private byte CalculateLrc(byte[] data, int index, int size)
    {
        if (data == null)
        {
            throw new System.ArgumentNullException("data");
        }
        // Sums the bytes from index while i differs from size, in byte arithmetic that wraps at
        // 256, then takes the two's complement. For example, 01 03 00 13 00 02 sum to 0x19, 0x19 ^
        // 0xFF is 0xE6, and adding one gives 0xE7.
        byte lrc = 0x00;
        for (int i = index; i != size; ++i)
        {
            lrc += data[i];
        }
        lrc = (byte)((lrc ^ 0xFF) + 1);
        return lrc;
    }
  }
}
