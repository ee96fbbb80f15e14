/*
 * Connects a gateway master over a serial port and turns incoming bytes into header and body
 * frames. The constructor creates one USBGWPort for each port number from 0 to portCount - 1 and
 * hooks the serial DataReceived event. Connect and Disconnect open and close the port and discard
 * pending input, and each does nothing if the port is already in the target state. The receive
 * handler reads a five-byte header, takes the frame length from its first two bytes, reads the
 * rest as the body and passes both parts to the base class.
 */
using System;
using System.IO.Ports;
using AldaTia.Logs;
using IOLinkCore.Commons.Tools;
using IOLinkCore.Communications.Responses;

namespace IOLinkCore.Communications
{
    public class USBGWMaster : GWMasterBase
    {
        public override bool IsConnected => this.Serial.IsOpen;

        internal SerialPort Serial { get; private set; }

        public USBGWMaster(string portName, byte portCount) : base(portName, portCount)
        {
            var ports = new USBGWPort[portCount];
            this.Ports = ports;
            for (byte i = 0; i < portCount; i++)
            {
                this.Ports[i] = new USBGWPort(this, i);
            }

            this.Serial = new SerialPort(Name);
            this.Serial.DataReceived += OnDataReceived;
        }

        /// <summary>
        /// The finalizer closes the serial port if it is still open, then disposes it.
        /// </summary>
        ~USBGWMaster()
        {
            this.Disconnect();
            this.Serial.Dispose();
        }

        public override void Connect()
        {
            if (this.IsConnected)
            {
                return;
            }
            this.Serial.Open();
            // Discarding right after opening drops bytes received before the connection, so
            // parsing starts with fresh input.
            this.Serial.DiscardInBuffer();
        }

        public override void Disconnect()
        {
            if (!this.IsConnected)
            {
                return;
            }
            this.Serial.DiscardInBuffer();
            this.Serial.Close();
        }

        /// <summary>
        /// 受信時のコールバック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDataReceived(Object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                var serialPort = (SerialPort)sender;

                //受信バッファのデータ数を取得する
                int readSize = serialPort.BytesToRead;

                //受信文が最低ヘッダー数以内であれば受信破棄（別スレッドで処理しているためここではエラーログを出すのみ）
                if (readSize < Header.HeaderSize)
                {
                    DebugLog.Output($"[RCV] NotRecv s:{readSize}", LogLevels.Warning);
                    // Nothing has been read yet, so these bytes stay in the buffer for a later
                    // event.
                    return;
                }

                //受信バッファからHeader分をbyte[]に読み込む
                byte[] headerBytes = new byte[Header.HeaderSize];
                // The frame length is the first two header bytes read by BitConverter in host
                // order, and it counts the header too. For example, 0x0A 0x00 on a little-endian
                // host gives 10, leaving 5 body bytes.
                serialPort.Read(headerBytes, 0, headerBytes.Length);

                //Header内のLength分を取得
                ushort length = BitConverter.ToUInt16(headerBytes, 0);

                //コマンドがHeaderだけの際は取得後終了
                if (length < Header.HeaderSize)
                {
                    DebugLog.Output(
                        $"[RCV] HeaderSizeEmpty NotRecv rs:{readSize} h:{DebugLog.ByteCodeToString(headerBytes)}",
                        LogLevels.Warning);
                    return;
                }

                //ボディ分の長さを再設定
                length -= Header.HeaderSize;

                //受信バッファからボディ分をbyte[]に読み込む
                byte[] bodyBytes = new byte[length];
                // Read may return fewer bytes than requested, so it is repeated until the whole
                // body has been read.
                int bodyRead = 0;
                // Read waits until at least one byte arrives. If a read timeout is set and
                // elapses, the TimeoutException lands in the catch below and the partly read frame
                // is dropped.
                while (bodyRead < length)
                {
                    bodyRead += serialPort.Read(bodyBytes, bodyRead, length - bodyRead);
                }

                this.OnDataReceived(headerBytes, bodyBytes);

                // Several frames can arrive in one event, so the handler calls itself while at
                // least a header's worth of bytes remains; each call handles one frame.
                if (serialPort.BytesToRead >= Header.HeaderSize)
                {
                    this.OnDataReceived(sender, e);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, since they would otherwise escape on the
                // thread that raises DataReceived.
                DebugLog.OutputException(ex);
            }
        }
    }
}
