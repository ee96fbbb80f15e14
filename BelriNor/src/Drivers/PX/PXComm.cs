/*
 * Sends one PX command at a time over a serial CDC link and checks the reply. SendCommand opens
 * the port if needed and writes the command's frame. It reads an 8-byte header and checks the
 * start code, command code and result code. It then reads the rest using the header's length
 * field, checks the CRC and hands the whole reply to the command's SetData. It returns true only
 * after setting OkResponse; every other exit sets some other Result, except a failed open, which
 * leaves Result untouched. Close and SendCommand share one lock, so a close cannot cut into an
 * exchange.
 */
using Solriro.Drivers;
using Solriro.Models;
using AldaTia.Logs;
using AldaTia.Utilities.Helpers;
using BelriNor.Drivers.PX.Commnad;
using System;
using System.Linq;
using System.Threading;

namespace BelriNor.Drivers.PX
{
    public class PXComm
    {
        private const uint CdcRetryCount = 3;
        private const byte ResponseResultNormal1 = 0x00;
        private const byte ResponseResultNormal2 = 0x00;
        /// <summary>
        /// Result bytes are matched as byte 6 then byte 7. An error reply has 0x01 at byte 6 and
        /// 0x00 at byte 7, a not-possible reply has 0x02 then 0x00, and a normal reply needs both
        /// bytes to be zero.
        /// </summary>
        private const byte ResponseResultError1 = 0x00;
        private const byte ResponseResultError2 = 0x01;
        private const byte ResponseResultNotPossible1 = 0x00;
        private const byte ResponseResultNotPossible2 = 0x02;

        private CdcConnector port;
        
        private Solriro.Models.SerialOptions serialOptions;
        private readonly object lockObject = new object();

        public PXComm(Solriro.Models.SerialOptions serialOptions)
        {
            this.serialOptions = serialOptions;
        }

        public void Close()
        {
            lock (lockObject)
            {
                if (port != null && port.IsOpen)
                {
                    port.Close();
                }
            }
        }

        /// <summary>
        /// コマンド送信を行います。
        /// </summary>
        /// <param name="command">送信するコマンド</param>
        /// <returns>コマンド送信が成功した場合はTrue  コマンド送信が失敗した場合はFalse</returns>
        public bool SendCommand(BelriNor.Drivers.PX.Commnad.CommandBase command)
        {
            lock (lockObject)
            {
            if (port == null)
            {
                // Created once, with the first command's timeout; later commands override it
                // through ChangeTimeout.
                port = new CdcConnector(CdcRetryCount, 8, command.CdcTimeout);
            }

            if (port.IsOpen == false)
            {
                if (port.Open(serialOptions.Port, serialOptions.Baundrate, serialOptions.DataBit, serialOptions.ParityBit, serialOptions.StopBit) == false)
                {
                    return false;
                }
                
                // Runs only right after a fresh open, so the first command after each reconnect
                // waits two extra seconds.
                Thread.Sleep(2000);
            }

            try
            {
                port.ChangeTimeout(command.CdcTimeout);
                // 送信データ取得
                byte[] sendData = command.GetData();

                // 送信
                port.Write(sendData);
                // 受信
                byte[] headerData = port.Read(8);

                // 受信結果判定

                // タイムアウト
                if (headerData == null)
                {
                    port.ComPurge();
                    command.Result = CommandBase.CommandResultTypes.Timeout;
                    ConetLog.Assert(false, LogTypes.COMM, "通信タイムアウトが発生しました(ヘッダー部)");
                    // A timeout closes the port, so the next call reopens it and waits again; the
                    // other rejection paths only purge and keep the port open.
                    port.Close();
                    return false;
                }

                // 開始コード不正
                if (headerData[0] != 0xAA || headerData[1] != 0xAA)
                {
                    port.ComPurge();
                    command.Result = CommandBase.CommandResultTypes.StartCodeError;
                    return false;
                }

                // Read in machine byte order; it counts every reply byte after the two start
                // bytes, CRC included.
                short headerDataLen = BitConverter.ToInt16(headerData, 2);
                byte[] commandNoBytes = command.FirstWordNoBytes;

                // コマンドコード不正
                if( headerData[4] != commandNoBytes[0] || headerData[5] != commandNoBytes[1])
                {
                    port.ComPurge();
                    command.Result = CommandBase.CommandResultTypes.CommandCodeError;
                    return false;
                }

                // エラー
                if (headerData[6] == ResponseResultError2 && headerData[7] == ResponseResultError1)
                {
                    port.ComPurge();
                    command.Result = CommandBase.CommandResultTypes.ErrorResponse;
                    return false;
                }

                // コマンド受付不可
                if (headerData[6] == ResponseResultNotPossible2 && headerData[7] == ResponseResultNotPossible1)
                {
                    port.ComPurge();
                    command.Result = CommandBase.CommandResultTypes.CommandNotPossible;
                    return false;
                }

                // その他
                if (headerData[6] != ResponseResultNormal1 || headerData[7] != ResponseResultNormal2)
                {
                    port.ComPurge();
                    command.Result = CommandBase.CommandResultTypes.UnknownResponseCode;
                    // Both result bytes are logged as one 16-bit number so the unknown code can be
                    // read back from the log.
                    short code = BitConverter.ToInt16(headerData, 6);
                    ConetLog.Print(LogLevels.Error, LogTypes.COMM, ("不明な受信結果を検出 Code: " + code), 2);
                    return false;
                }

                // LEN（24） - 2 - index0(2) - index6(2)
                int len = (headerDataLen - 2 - 2 - 2);
                // データ部、CRC部受信
                byte[] datacrcdata = port.Read((uint)len);

                // タイムアウト
                if (datacrcdata == null)
                {
                    port.ComPurge();
                    command.Result = CommandBase.CommandResultTypes.Timeout;
                    ConetLog.Assert(false, LogTypes.COMM, "通信タイムアウトが発生しました(データ部)");
                    port.Close();
                    return false;
                }

                // データ長不正
                if ((int)headerDataLen != (datacrcdata.Length + 8 - 2))
                {
                    port.ComPurge();
                    command.Result = CommandBase.CommandResultTypes.DataLengthError;
                    return false;
                }

                // 可変長受信の場合、データ長は相手がわからず、データ数も不定なので、この時点で決める
                if(command.IsVariableReceiveParameterSize == true)
                {
                    // Everything read after the header except the 2 CRC bytes counts as parameter
                    // data, so 18 bytes read gives 16. It is set here, before the CRC check below
                    // reads ResponseSize.
                    command.ReceiveParameterSize = datacrcdata.Length - 2;
                }

                // 受信データ作成
                byte[] reciveData = headerData.Concat(datacrcdata).ToArray();
                // CRC計算
                byte[] crc = CRCHelper.GetCRC(reciveData, 0, (ushort)(command.ResponseSize - 2));

                // CRC不正
                if (reciveData[command.ResponseSize - 2] != crc[0] || reciveData[command.ResponseSize - 1] != crc[1])
                {
                    port.ComPurge();
                    command.Result = CommandBase.CommandResultTypes.CRCError;
                    return false;
                }

                // 取得したデータ設定
                if (command.SetData(reciveData) == false)
                {
                    port.ComPurge();
                    command.Result = CommandBase.CommandResultTypes.ErrorResponse;
                    return false;
                }

                command.Result = CommandBase.CommandResultTypes.OkResponse;
            }
            catch (Exception ex)
            {
                // Any exception from the port or the command closes the port, so the next call
                // starts with a fresh open.
                ConetLog.Print(LogLevels.Error, LogTypes.COMM, ("通信エラー: " + ex.ToString()), 2);
                command.Result = CommandBase.CommandResultTypes.Exception;
                port.Close();
                return false;
            }

            return true;
            }
        }
    }
}
