/*
 * Wraps one SerialPort for blocking, fixed-size exchanges. The constructor sizes the buffers and
 * sets the timeouts. Open applies the port name and line settings through SetSettings and retries
 * on failure. Write and Read then move bytes, and Read waits until the requested count arrives or
 * the stored timeout passes. Most methods catch exceptions, log them as warnings and report
 * failure as false or null instead of throwing.
 */
using System;
using System.IO.Ports;
using System.Linq;
using AldaTia.Logs;
using Solriro.Types;

namespace Solriro.Drivers
{
    /// <summary>
    /// シリアル (USB CDC / RS-485) ポートの接続。読み出しは同期で、指定バイト数がそろうまで待つ。
    /// </summary>
    public class CdcConnector
    {
        #region フィールド
        private readonly SerialPort port = new SerialPort();

        /// <summary>Open を試す回数</summary>
        private readonly uint retryCount;

        /// <summary>
        /// Kept beside the port's own ReadTimeout because Read also uses it as one overall deadline
        /// across several partial reads.
        /// </summary>
        private uint timeout;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="retryCount">Open を試す回数</param>
        /// <param name="bufferSize">送受信バッファの大きさ (KB)</param>
        /// <param name="timeout">読み書きのタイムアウト (ms)</param>
        public CdcConnector(uint retryCount, uint bufferSize, uint timeout)
        {
            // A retry count of 0 becomes 1, so Open always makes at least one attempt.
            this.retryCount = Math.Max(retryCount, 1);
            // bufferSize is in KB, so 4 gives 4096 bytes for each buffer.
            this.port.ReadBufferSize = (int)bufferSize * 1024;
            this.port.WriteBufferSize = (int)bufferSize * 1024;
            this.ChangeTimeout(timeout);
        }

        /// <summary>
        /// ポートが開いているか
        /// </summary>
        public bool IsOpen
        {
            get { return this.port.IsOpen; }
        }

        /// <summary>
        /// ポートを開く。失敗したら retryCount 回まで試す。
        /// </summary>
        public bool Open(string portName, ConetEnums.Baudrates baudrate, ConetEnums.DataBits dataBit, ConetEnums.ParityBits parityBit, ConetEnums.StopBits stopBit)
        {
            for (uint i = 0; i < this.retryCount; i++)
            {
                try
                {
                    // Closing first lets Open switch an already open connector to another port or
                    // other settings, since the properties are then set on a closed port.
                    if (this.port.IsOpen)
                    {
                        this.port.Close();
                    }
                    this.port.PortName = portName;
                    SetSettings(this.port, baudrate, dataBit, parityBit, stopBit);
                    this.port.Open();
                    return true;
                }
                catch (Exception ex)
                {
                    // Each failure is logged, and the next attempt follows at once with no delay
                    // between tries.
                    ConetLog.Print(LogLevels.Warn, LogTypes.Communication, portName + ": " + ex.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// ポートを閉じる。閉じた (または開いていない) とき true、失敗したとき false。
        /// </summary>
        public bool Close()
        {
            try
            {
                if (this.port.IsOpen)
                {
                    this.port.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Warn, LogTypes.Communication, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 送受信バッファを捨てる
        /// </summary>
        public bool ComPurge()
        {
            try
            {
                this.port.DiscardInBuffer();
                this.port.DiscardOutBuffer();
                return true;
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Warn, LogTypes.Communication, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 書き込む
        /// </summary>
        public bool Write(byte[] data)
        {
            try
            {
                this.port.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Warn, LogTypes.Communication, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// ちょうど size バイト読む。タイムアウトまでにそろわなければ null。
        /// </summary>
        public byte[] Read(uint size)
        {
            // A size of 0 skips the loop and returns an empty array.
            var data = new byte[size];
            var limit = DateTime.Now.AddMilliseconds(this.timeout);
            int count = 0;
            try
            {
                while (count < size)
                {
                    // SerialPort.Read returns what is already buffered, up to the remaining count,
                    // so several passes may be needed. It throws TimeoutException when no byte
                    // arrives within ReadTimeout.
                    count += this.port.Read(data, count, (int)size - count);
                    // The deadline counts from entry. With a timeout of 500 and bytes trickling
                    // in, a read that still lacks bytes after 500 ms returns null even though each
                    // pass got some data.
                    if (count < size && DateTime.Now > limit)
                    {
                        return null;
                    }
                }
                return data;
            }
            catch (TimeoutException)
            {
                // Timeouts return null without logging; other exceptions, such as reading a closed
                // port, are logged first.
                return null;
            }
            catch (Exception ex)
            {
                ConetLog.Print(LogLevels.Warn, LogTypes.Communication, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 読み書きのタイムアウト (ms) を変える
        /// </summary>
        public bool ChangeTimeout(uint timeout)
        {
            this.timeout = timeout;
            this.port.ReadTimeout = (int)timeout;
            this.port.WriteTimeout = (int)timeout;
            return true;
        }

        /// <summary>
        /// 開いているポートの通信設定が指定と同じか
        /// </summary>
        public bool ComSettingsEqual(ConetEnums.Baudrates baudrate, ConetEnums.DataBits dataBit, ConetEnums.ParityBits parityBit, ConetEnums.StopBits stopBit)
        {
            // A throwaway SerialPort converts the enums exactly as SetSettings does, so the
            // comparison uses the same mapping as Open.
            using (var other = new SerialPort())
            {
                SetSettings(other, baudrate, dataBit, parityBit, stopBit);
                return this.port.BaudRate == other.BaudRate && this.port.DataBits == other.DataBits
                    && this.port.Parity == other.Parity && this.port.StopBits == other.StopBits;
            }
        }

        /// <summary>
        /// 通信設定をポートに設定する
        /// </summary>
        private static void SetSettings(SerialPort target, ConetEnums.Baudrates baudrate, ConetEnums.DataBits dataBit, ConetEnums.ParityBits parityBit, ConetEnums.StopBits stopBit)
        {
            target.BaudRate = ToBaudRate(baudrate);
            // Unmatched enum values fall back to defaults: anything but Bit7 gives 8 data bits,
            // anything but Odd or Even gives no parity, and anything but Two or OnePointFive gives
            // one stop bit.
            target.DataBits = dataBit == ConetEnums.DataBits.Bit7 ? 7 : 8;
            target.Parity = parityBit == ConetEnums.ParityBits.Odd ? Parity.Odd : parityBit == ConetEnums.ParityBits.Even ? Parity.Even : Parity.None;
            target.StopBits = stopBit == ConetEnums.StopBits.Two ? StopBits.Two : stopBit == ConetEnums.StopBits.OnePointFive ? StopBits.OnePointFive : StopBits.One;
        }

        /// <summary>
        /// 列挙値の名前の数字 (例 Br9600bps → 9600) から bps を得る
        /// </summary>
        private static int ToBaudRate(ConetEnums.Baudrates baudrate)
        {
            int value;
            // Digits are taken from the enum name in order, so Br115200bps gives 115200; a name
            // without digits fails to parse and gives 9600.
            return int.TryParse(new string(baudrate.ToString().Where(char.IsDigit).ToArray()), out value) ? value : 9600;
        }
    }
}
