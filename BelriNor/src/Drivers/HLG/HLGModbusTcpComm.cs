/*
 * Sends Modbus-TCP commands to one device over a TcpClient and reads back each reply. Init closes
 * any socket and sets the status to Creating, so the next SendCommand pings the device and
 * connects on the caller's thread. After Close the status is Disconnected, so later sends start a
 * background reconnect task and return false until it sets Connected. Each send writes header plus
 * command data, reads into a shared 256-byte buffer until the frame's length byte is satisfied,
 * and checks the length. It then strips the header, maps Modbus exception replies and passes the
 * data to command.SetData.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

using Solriro.Models;

using AldaTia.Logs;

namespace BelriNor.Drivers.HLG {
  /// <summary>
  ///   Modbus-TCP 通信クラス
  /// </summary>
  public class HLGModbusTcpComm : IDisposable, IHLGComm {
    /// <summary>接続情報</summary>
    private readonly ConnectionInfo connectionInfo;

    /// <summary>TCPClientインスタンス</summary>
    private TcpClient client;

    /// <summary>TCP/IPのNetwork Stream</summary>
    private NetworkStream stream;

    /// <summary>通信で利用するメモリ領域</summary>
    private readonly byte[] resultBytes = new byte[256];

    /// <summary>DisposeしたかどうかをCheckするフラグ</summary>
    private bool disposed;

    /// <summary>TCP/IP通信状態</summary>
    TCPConnectionStatus status;

    /// <summary>再接続を行うタスク</summary>
    Task reConnectTask;

    /// <summary>
    ///   コンストラクタ
    /// </summary>
    public HLGModbusTcpComm(ConnectionInfo connectionInfo) {
      // Only the first IPv4 entry is used, with its Port2 number as the TCP port.
      this.connectionInfo = connectionInfo;
    }

    /// <summary>
    ///   デストラクタ
    /// </summary>
    ~HLGModbusTcpComm() {
      // Close runs here because Dispose(false) only waits for the reconnect task and skips Close.
      Close();
      Dispose(false);
    }

    #region 多重起動用に同一装置に接続しているかどうか
    /// <summary>
    /// Close resets this to false, so a value set before a disconnect does not carry over to the
    /// next connection.
    /// </summary>
    public bool IsCheckedForConnectionToSameUnit { get; set; }
    #endregion

    #region 送受信系

    /// <summary>
    ///   コマンド送信
    /// </summary>
    /// <param name="command">送信コマンドのインスタンス</param>
    /// <returns>true: 成功, false: 失敗</returns>
    /// <remarks>
    ///   送信コマンドのベースのバイト配列は、CommandプロパティにてバイナリListの取得が出来る。
    /// </remarks>
    public bool SendCommand(Command.CommandBase command) {
      // Declared outside the try so the catch blocks can log whatever was built before the
      // failure; LogPrint leaves out the null ones.
      byte[] sendBytes = null;
      byte[] resBytes = null;

      // 例外対策
      try {
        // 送受信前の確認を行う
        // 接続時の受信タイムアウトは3000ms。接続が失われた場合は接続を試みる。
        const int transmissionTimeout = 3000;
        // Only Connected, or a successful connect in Creating, falls through to transmission;
        // every other path returns false.
        switch (status) {
          case TCPConnectionStatus.Connecting:
            // すでに再接続でConnectをトライしており、失敗については試行中のスレッドで通知しなければならない
            return false;

          case TCPConnectionStatus.Connected:
            // 送受信を許可する。
            client.ReceiveTimeout = (int)command.CdcTimeout;
            break;
                  
          case TCPConnectionStatus.Creating: {
            // クライアント未作成
            var ipAddress = connectionInfo.IPv4.First().IpAddress;
            var port = connectionInfo.IPv4.First().Port2.Number;
                      
            // PING送信しUnit確認
            using (Ping ping = new Ping()) {
              var pingReply = ping.Send(ipAddress);

              if (pingReply.Status == IPStatus.Success) {
                // The TcpClient constructor connects at once; a refused connection throws, and the
                // outer catch closes and records Exception.
                client = new TcpClient(ipAddress, port) { ReceiveTimeout = transmissionTimeout };
                // クライアントを作成したら送受信を許可する。
                stream = client.GetStream();
                status = TCPConnectionStatus.Connected;
              } else {
                LogPrint(LogLevels.Critical, "デバイスが見つかりません " + ipAddress + ":" + port);
                command.Result = Command.CommandBase.CommandResultTypes.Exception;
                // Close sets Disconnected, so the next call takes the background reconnect path,
                // not this synchronous one.
                Close();
                return false;
              }
            }
            break;
          }
                  
          default:
            // 再接続をバックグラウンドで行う
            if (!IsTaskFinished(reConnectTask))
              return false;

            // Setting Connecting before starting the task sends concurrent calls to the Connecting
            // case, and a still-running earlier task blocks a second one.
            status = TCPConnectionStatus.Connecting;
            // Runs on a thread-pool thread and writes client, stream, status and the triggering
            // command's Result; this call returns false whatever the outcome.
            reConnectTask = Task.Run(() => {
              try {
                var ipAddress = connectionInfo.IPv4[0].IpAddress;
                var port = connectionInfo.IPv4[0].Port2.Number;
                      
                // PING送信しUnit確認
                using (Ping ping = new Ping()) {
                  var pingReply = ping.Send(ipAddress);

                  if (pingReply.Status == IPStatus.Success) {
                    client = new TcpClient(ipAddress, port) { ReceiveTimeout = transmissionTimeout };
                    // クライアントを作成したら送受信を許可する。
                    stream = client.GetStream();
                    status = TCPConnectionStatus.Connected;
                  } else {
                    LogPrint(LogLevels.Critical, "デバイスが見つかりません " + ipAddress + ":" + port);
                    command.Result = Command.CommandBase.CommandResultTypes.Exception;
                    Close();
                  }
                }
              } catch (TimeoutException ex) {
                LogPrint(LogLevels.Critical, "通信タイムアウト: " + ex.ToString());
                command.Result = Command.CommandBase.CommandResultTypes.Timeout;
                Close();
              } catch (Exception ex) {
                LogPrint(LogLevels.Critical, "通信エラー: " + ex.ToString());
                command.Result = Command.CommandBase.CommandResultTypes.Exception;
                Close();
              }
            });
            // 戻り値はfalse
            return false;
        }

        // 送受信の開始

        // 容量を割り当てる
        var protocolHeader = command.CreateModbusTcpHeader();
        var commandData = command.GetData();
        sendBytes = new byte[protocolHeader.Length + commandData.Length];
        // Frame is header then data, e.g. a 6-byte header and 5 data bytes give 11 bytes with the
        // data at offset 6.
        Buffer.BlockCopy(protocolHeader, 0, sendBytes, 0, protocolHeader.Length);
        Buffer.BlockCopy(commandData, 0, sendBytes, protocolHeader.Length, commandData.Length);
        this.stream.Write(sendBytes, 0, sendBytes.Length); // この辺で例外

        // 受信して得られたデータ数だけ、ダイレクトに以下のバイナリListに追加する。
        var resultLength = this.stream.Read(this.resultBytes, 0, this.resultBytes.Length);  // ここでタイムアウト発生で例外
        // The first check short-circuits, so the length byte is read only once a full header has
        // arrived. With a HeaderSize of 6 and byte 5 equal to 5, reading stops at 11 bytes. A
        // first Read of 0 skips the loop with length 0.
        while (resultLength > 0 && (resultLength < Command.CommandBase.HeaderSize || resultLength < Command.CommandBase.HeaderSize + GetDataLength(this.resultBytes))) {
          var readLength = this.stream.Read(this.resultBytes, resultLength, this.resultBytes.Length - resultLength);
          // Zero means the peer closed or the 256-byte buffer is full; the length check below
          // judges the partial frame.
          if (readLength == 0)
            break;
          resultLength += readLength;
        }

        // 応答結果
        var result = new byte[resultLength];
        // Copied out because resultBytes is reused by every call.
        Buffer.BlockCopy(this.resultBytes, 0, result, 0, resultLength);

        // 受信データの長さと後続のバイナリの長さが異なる場合
        if (GetDataLength(result) != (uint)(result.Length - Command.CommandBase.HeaderSize)) {
          command.Result = Command.CommandBase.CommandResultTypes.DataLengthError;
          LogPrint(LogLevels.Critical, "データ長の異常発生", sendBytes);
          return false;
        }

        // プロトコルデータ除外
        resBytes = new byte[result.Length - Command.CommandBase.HeaderSize]; // プロトコル CE00 0000 0005 完の6バイト
        // resBytes begins right after the header, so index 1 lines up with the function code
        // position in the sent data.
        Buffer.BlockCopy(result, Command.CommandBase.HeaderSize, resBytes, 0, resBytes.Length);

        // 例外応答
        if (resBytes[1] == sendBytes[protocolHeader.Length + 1] + 0x80) {
          // コマンドごとに見やすくしようかと思ったが、想定のEXCとして列挙されている事もあり、それぞれの対応でやる。
          switch (resBytes[2]) {
            // Exception codes 1 to 4 get their own result; any other code becomes ErrorResponse. A
            // reply shorter than three bytes throws on resBytes[2] and ends as Exception.
            case 0x1:
              command.Result = Command.CommandBase.CommandResultTypes.FunctionCodeError;
              break;

            case 0x2:
              command.Result = Command.CommandBase.CommandResultTypes.DataAddressError;
              break;

            case 0x3:
              command.Result = Command.CommandBase.CommandResultTypes.DataValueError;
              break;

            case 0x4:
              command.Result = Command.CommandBase.CommandResultTypes.CommandNotPossible;
              break;

            default:
              command.Result = Command.CommandBase.CommandResultTypes.ErrorResponse;
              break;
          }

          LogPrint(LogLevels.Critical, "例外レスポンス: " + command.Result, sendBytes, resBytes);
          return false;
        }

        // SetData
        if (command.SetData(resBytes) == false) {
          // 単純なエラー応答応答
          command.Result = Command.CommandBase.CommandResultTypes.ErrorResponse;
          // SetData returning false means the command rejected the reply content.
          LogPrint(LogLevels.Critical, "SetDataで想定外の受信バイトが発生", sendBytes, resBytes);
          return false;
        }

        // The only path that returns true.
        command.Result = Command.CommandBase.CommandResultTypes.OkResponse;
        return true;
      } catch (TimeoutException ex) {
        LogPrint(LogLevels.Critical, "通信タイムアウト: " + ex.ToString(), sendBytes, resBytes);
        command.Result = Command.CommandBase.CommandResultTypes.Timeout;
        // Closing after any exception makes the next SendCommand start a background reconnect.
        Close();
        return false;
      } catch (Exception ex) {
        LogPrint(LogLevels.Critical, "通信エラー: " + ex.ToString(), sendBytes, resBytes);
        command.Result = Command.CommandBase.CommandResultTypes.Exception;
        Close();
        return false;
      }
    }

    #endregion

    #region 初期化系
    /// <summary>
    ///   初期化
    /// </summary>
    public void Init() {
      // クライアントを作成しに行く
      Close();
      // Close first releases a live socket; Creating makes the next send connect synchronously.
      status = TCPConnectionStatus.Creating;
    }

    /// <summary>
    ///   レスポンスからデータ部の長さを取得する
    /// </summary>
    /// <param name="res">レスポンス</param>
    /// <returns>データ部の長さ</returns>
    public uint GetDataLength(byte[] res) {
      // The single length byte at index 5, so 0 to 255; shorter arrays throw.
      return (uint)(res[5] - 0);
    }

    /// <summary>
    ///   クローズ
    /// </summary>
    public void Close() {
      // 接続されていればCloseする
      if (status == TCPConnectionStatus.Connected) {
        // Stream and client are only touched when Connected; in other states Close only resets the
        // status and flag.
        stream.Close();
        client.Close();
      }
      status = TCPConnectionStatus.Disconnected;
      IsCheckedForConnectionToSameUnit = false;
    }

    #endregion

    #region IDisposable members

    /// <summary>
    ///   IDisposableインタフェースを実装する
    /// </summary>
    public void Dispose() {
      // Dispose(true) also closes the connection; SuppressFinalize stops the finalizer from
      // repeating it.
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    ///   リソース解放
    /// </summary>
    public virtual void Dispose(bool disposing) {
      if (this.disposed)
        return;

      if (this.reConnectTask != null) {
        // Blocks until a pending reconnect ends, so the task cannot reopen client or stream after
        // disposal.
        Task.WaitAll(reConnectTask);
      }

      if (disposing) {
        this.Close();
      }

      // Later Dispose calls return at the check above.
      this.disposed = true;
    }

    #endregion
    #region Debug

    /// <summary>
    ///   コンソール出力
    /// </summary>
    /// <param name="communication">通信用のバイナリ情報</param>
    /// <param name="type">推奨する実行タイプ</param>
    [Conditional("DEBUG")]
    private static void ConsoleWriteLine(byte[] communication, int type = 0) {
      // Type 1 prefixes "[S] ", type 2 "[R] ", any other value prints bare hex; Conditional
      // removes calls outside DEBUG builds.
      switch (type) {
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
    #endregion

    #region プライベートメソッド群
    // .NET4.5.2対応 Task.WaitしていないTaskを回収するのに使うよ https://stackoverflow.com/questions/38797569/c-sharp-checking-if-task-is-finished
    private bool IsTaskFinished(Task task) {
      // Null means no reconnect has been started, so a new one may run.
      if (task == null)
        return true;

      bool result = false;
      // Only terminal states count as finished; Created, WaitingToRun and Running return false.
      switch (task.Status) {
        case System.Threading.Tasks.TaskStatus.RanToCompletion:
        case System.Threading.Tasks.TaskStatus.Canceled:
        case System.Threading.Tasks.TaskStatus.Faulted:
          result = true;
          break;
      }

      return result;
    }

    /// <summary>
    ///   デバッグログに出力
    /// </summary>
    private void LogPrint(LogLevels level, string message, byte[] sendBytes = null, byte[] recvBytes = null) {
      // BitConverter.ToString gives hyphen-separated hex, e.g. bytes 0x01 and 0x03 become "01-03".
      string sendCommandString = (sendBytes == null) ? string.Empty : " [S] " + BitConverter.ToString(sendBytes);
      string recvCommandString = (recvBytes == null) ? string.Empty : " [R] " + BitConverter.ToString(recvBytes);
      ConetLog.Print(level, LogTypes.System, message + sendCommandString + recvCommandString, 3);
    }
    #endregion
  }
}
