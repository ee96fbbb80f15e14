using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Linq;
using System.Collections.Concurrent;


namespace RelaySocketClient
{
    class CRelaySocketClient : IRelaySocketClient
    {
        /// <summary>
        /// Environment variable names set by the proxy overload of InitializeASync before
        /// launching; a process started with UseShellExecute false inherits this process's
        /// environment.
        /// </summary>
        private const String ENV_PROXY_USER = "RS_PROXY_USER";
        private const String ENV_PROXY_PASSWD = "RS_PROXY_PASSWD";

        private const String LOCALHOST = "127.0.0.1";           // Relay Socket Server IP address
        private const uint BUF_SIZE = 4096;                     // buffer size of received data
        private const int RETRY_COUNT = 40;                     // try count to connect relay socket server
        private const int RETRY_INTERVAL_MILLISEC = 1500;       // retry interval to connect relay socket server
        /// <summary>
        /// Multiplied by 1000 for sessionStopTimeoutTimer, so 7200 seconds becomes an interval of
        /// 7,200,000 ms.
        /// </summary>
        private const double DEFAULT_SESSION_STOP_TIMEOUT = 7200;       // no data receive timeout value (sec.) 

        /// <summary>
        /// Set by LaunchCallback and cleared by the receive task on disconnect. The sender loop
        /// stops once it is null. Creation, writes and closing happen under lockSocket.
        /// </summary>
        private TcpClient socket;
        private EServiceStatus serviceStatus;
        private CancellationTokenSource cancelSource;
        /// <summary>
        /// lockSocket guards the socket, while lockResource guards serviceStatus, cancelSource,
        /// commandQueue and the fields Close resets.
        /// </summary>
        private object lockSocket = new Object();
        private object lockResource = new Object();
        private CRelaySocketSession session;
        /// <summary>
        /// Starts as a no-op delegate, and Close puts the no-op back so callbacks after a reset go
        /// nowhere.
        /// </summary>
        private DRelaySocketNotification notify = delegate (ERelaySocketNotification n, String d) { };
        /// <summary>
        /// Created anew by each InitializeASync and consumed by a single sender task, which nulls
        /// and disposes it on exit, so AddCommand checks it for null.
        /// </summary>
        private BlockingCollection<CRelaySocketCommand> commandQueue;
        /// <summary>
        /// Payloads filled by the receive task and drained by GetReceivedMessage. Both sides lock
        /// on the queue object itself.
        /// </summary>
        private Queue<byte[]> userDataQueue = new Queue<byte[]>(32);
        private Int32 portNumber;
        private String myDeviceId;
        /// <summary>
        /// One-shot idle timer. It starts when a session starts and restarts on each user data
        /// command sent or received. When it fires, the current session is stopped.
        /// </summary>
        private System.Timers.Timer sessionStopTimeoutTimer;

        /// <summary>
        /// Exposed in seconds while the timer works in milliseconds; setting 60 stores an Interval
        /// of 60000.
        /// </summary>
        public double AutoSessionStopTimeout
        {
            get
            {
                return sessionStopTimeoutTimer.Interval / 1000;
            }
            set
            {
                sessionStopTimeoutTimer.Interval = value * 1000;
            }
        }

        public ESessionState SessionStatus
        {
            get
            {
                return session.State;
            }
        }

        /// <summary>
        /// InitializeASync moves NOT_IN_SERVICE to INITIALIZING, a successful connection in
        /// LaunchCallback moves it to IN_SERVICE, and Close returns it to NOT_IN_SERVICE.
        /// </summary>
        private enum EServiceStatus
        {
            NOT_IN_SERVICE = 0,
            INITIALIZING,
            IN_SERVICE,
        }
        public CRelaySocketClient()
        {
            serviceStatus = EServiceStatus.NOT_IN_SERVICE;
            // The first callback receives the buffered user data when a session starts. It runs
            // while the session holds its own lock, which is reentrant on the same thread, so
            // calling HandleUserDataCommand from here works.
            session = new CRelaySocketSession(
                delegate (List<CRelaySocketCommand> cmdList)
                {
                    // When start session sequence succeeds, enqueue the user data command
                    // which has been buffered, and transmit the command to relay socket
                    // server again.
                    String deviceId = session.PartnerDevice;
                    // PartnerDevice is already set before this callback runs, so commands for that
                    // device go straight to the queue. Commands for other devices are buffered
                    // again and trigger a session request of their own.
                    foreach (var c in cmdList.Where(c => c.DeviceId == deviceId))
                    {
                        AddCommand(c);
                    }
                    foreach (var c in cmdList.Where(c => c.DeviceId != deviceId))
                    {
                        AddCommand(session.HandleUserDataCommand(c));
                    }
                },
                delegate (List<CRelaySocketCommand> cmdList)
                {
                    // When start session sequence failed, discard user data commands which has
                    // been buffered, and notify BAD-COMMAND-ERROR.
                    String deviceId = session.RequestToDevice;
                    // RequestToDevice still names the failed device here because the session
                    // clears it only after this callback returns. Commands for that device are
                    // dropped, and commands for other devices are resubmitted.
                    foreach (var c in cmdList.Where(c => c.DeviceId != deviceId))
                    {
                        AddCommand(session.HandleUserDataCommand(c));
                    }
                }
            );

            sessionStopTimeoutTimer = new System.Timers.Timer(DEFAULT_SESSION_STOP_TIMEOUT * 1000);
            sessionStopTimeoutTimer.Elapsed +=
            delegate (System.Object s, ElapsedEventArgs e)
            {
                // With no device argument, Stop acts on whatever request or session is current.
                // This handler runs on a thread-pool thread.
                this.StopSessionASync();
            };
            // The timer fires once per start, and the sender and receiver restart it with Stop
            // then Start.
            sessionStopTimeoutTimer.AutoReset = false;
        }

        /// <summary>
        /// Does nothing unless the client is NOT_IN_SERVICE, so repeat calls during initialization
        /// or service are ignored. It prepares a fresh token source and command queue for the new
        /// sender and returns at once. The outcome arrives later through LaunchCallback, where a
        /// failure is reported as LOCAL_CONNECT_ERROR.
        /// </summary>
        public void InitializeASync(DRelaySocketNotification notificationCallback, Int32 argPortNumber)
        {
            lock (this.lockResource)
            {
                if (this.serviceStatus != EServiceStatus.NOT_IN_SERVICE)
                {
                    return;
                }
                this.serviceStatus = EServiceStatus.INITIALIZING;
                this.cancelSource = new CancellationTokenSource();
                this.commandQueue = new BlockingCollection<CRelaySocketCommand>();
                this.portNumber = argPortNumber;
                // Stays null until a LOCAL_CONNECT notification supplies the own device id.
                this.myDeviceId = null;
                this.notify = notificationCallback;
            }

            new CRelaySocketClientLauncher().LaunchASync(new DLaunchCallback(LaunchCallback));
        }

        /// <summary>
        /// The two variables stay set in this process after the call, and the launched server
        /// inherits them.
        /// </summary>
        public void InitializeASync(DRelaySocketNotification notificationCallback, Int32 argPortNumber, String proxyUser, String proxyPasswd)
        {
            System.Environment.SetEnvironmentVariable(ENV_PROXY_USER, proxyUser);
            System.Environment.SetEnvironmentVariable(ENV_PROXY_PASSWD, proxyPasswd);
            InitializeASync(notificationCallback, argPortNumber);
        }

        public void KillASync()
        {
            // Addressed to the own device id; before LOCAL_CONNECT that id is null, which
            // GetInstance turns into "self".
            this.AddCommand(CRelaySocketCommand.GetInstance(ECommandType.FORCE, 30591, myDeviceId, null));
        }

        public void StartSessionASync(String toDeviceId)
        {
            // Start reads only the device id from this command. It returns an empty list when a
            // session or request to the same device already exists, so nothing is queued in that
            // case.
            this.AddCommand(session.Start(CRelaySocketCommand.GetInstance(ECommandType.CONNECTION, 8194, toDeviceId, null)));
        }

        /// <summary>
        /// With null, any pending request or started session is stopped. With a device, a started
        /// session is stopped only if that device is the partner, but a pending request is
        /// cancelled whatever device is passed.
        /// </summary>
        public void StopSessionASync(String toDeviceId = null)
        {
            CRelaySocketCommand c = null;
            if (toDeviceId != null)
            {
                c = CRelaySocketCommand.GetInstance(ECommandType.CONNECTION, 8197, toDeviceId, null);
            }
            this.AddCommand(session.Stop(c));
        }

        public void SendMessageASync(String toDeviceId, Byte[] data)
        {
            SendUserDataASync(0, toDeviceId, data);
        }

        /// <summary>
        /// Differs from SendMessageASync only in the id, taken from CMessageSerial.GetNumber()
        /// instead of 0.
        /// </summary>
        public void SendRequestASync(String toDeviceId, Byte[] data)
        {
            SendUserDataASync(CMessageSerial.GetNumber(), toDeviceId, data);
        }

        /// <summary>
        /// The command is queued at once when the session with toDeviceId is started. Otherwise the
        /// session buffers it and a session request is queued instead.
        /// </summary>
        private void SendUserDataASync(Int32 id, String toDeviceId, Byte[] data)
        {
            this.AddCommand(session.HandleUserDataCommand(CRelaySocketCommand.GetInstance(ECommandType.USERDATA, id, toDeviceId, data)));
        }

        /// <summary>
        /// Non-blocking: returns the oldest payload, or null when nothing is waiting.
        /// </summary>
        public byte[] GetReceivedMessage()
        {
            lock (userDataQueue)
            {
                return userDataQueue.Count > 0 ? userDataQueue.Dequeue() : null;
            }
        }

        /// <summary>
        /// Goes straight to the queue without involving the session state.
        /// </summary>
        public void CheckConductionASync(String toDeviceId)
        {
            this.AddCommand(CRelaySocketCommand.GetInstance(ECommandType.CONNECTION, 8193, toDeviceId, null));
        }

        /// <summary>
        /// Like CheckConductionASync, this goes straight to the queue whatever the session state
        /// is.
        /// </summary>
        public void ForceStopASync(String toDeviceId)
        {
            this.AddCommand(CRelaySocketCommand.GetInstance(ECommandType.FORCE, 30549, toDeviceId, null));
        }

        private void LaunchCallback(bool result)
        {
            // A socket already present means a connection exists, so a later launch result is
            // ignored.
            if (this.socket != null) { return; }

            if (!result)
            {
                // The callback is captured before Close, because Close replaces notify with a
                // no-op.
                DRelaySocketNotification cb = this.notify;
                this.Close();
                this.NotifyCallback(cb, ERelaySocketNotification.LOCAL_CONNECT_ERROR, null);
                return;
            }

            // Up to 40 attempts, each preceded by a 1.5 s sleep, so giving up takes at least 60
            // seconds.
            int retry = 0;
            while (retry++ < RETRY_COUNT)
            {
                Thread.Sleep(RETRY_INTERVAL_MILLISEC);
                lock (this.lockSocket)
                {
                    try
                    {
                        // The TcpClient constructor connects synchronously and throws
                        // SocketException when the connection is refused; the catch below handles
                        // that case.
                        this.socket = new TcpClient((String)LOCALHOST, (Int32)this.portNumber);
                        if (this.socket != null)
                        {
                            if (this.socket.Connected)
                            {
                                break;
                            }
                            this.socket.Close();
                            this.socket = null;
                        }
                        continue;
                    }

                    catch (SocketException)
                    {
                        this.socket = null;
                        continue;
                    }
                }
            }

            if (this.socket != null)
            {
                // Both tasks start before the status becomes IN_SERVICE, and AddCommand accepts
                // commands only after that change.
                this.SendMessageASync();
                this.ReceiveMessageAsync();
                lock (this.lockResource)
                {
                    this.serviceStatus = EServiceStatus.IN_SERVICE;
                }
                return;
            }
            else
            {
                DRelaySocketNotification cb = this.notify;
                this.Close();
                this.NotifyCallback(cb, ERelaySocketNotification.LOCAL_CONNECT_ERROR, null);
                return;
            }
        }

        /// <summary>
        /// This task is the single consumer of commandQueue. It captures the current token source
        /// and queue so a later InitializeASync, which replaces both, does not affect this loop.
        /// Take blocks until a command arrives or Close cancels the token, and cancellation ends
        /// the loop.
        /// </summary>
        private void SendMessageASync()
        {
            Task.Factory.StartNew(
            delegate ()
            {
                if (this.socket == null) { return; }
                CancellationTokenSource src = this.cancelSource;
                BlockingCollection<CRelaySocketCommand> queue = this.commandQueue;
                CancellationToken tkn = src.Token;
                while (this.socket != null)
                {
                    try
                    {
                        CRelaySocketCommand queueData = queue.Take(tkn);
                        byte[] b = queueData.toByteArray();
                        lock (this.lockSocket)
                        {
                            if (this.socket == null || !this.socket.Connected)
                            {
                                break;
                            }
                            // Writing under lockSocket keeps the write from overlapping the
                            // receive task closing the socket.
                            this.socket.GetStream().Write(b, 0, b.Length);
                        }
                        // Each user data command sent restarts the idle countdown from its full
                        // interval.
                        if (queueData.getType() == ECommandType.USERDATA)
                        {
                            this.sessionStopTimeoutTimer.Stop();
                            this.sessionStopTimeoutTimer.Start();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }
                // Close runs only if no newer initialization has replaced the token source.
                // commandQueue is cleared only if it is still this loop's queue. This way, cleanup
                // from an old run leaves a newer run intact.
                lock (this.lockResource)
                {
                    if (this.cancelSource == src)
                    {
                        this.Close();
                    }
                    if (this.commandQueue == queue)
                    {
                        this.commandQueue = null;
                    }
                    queue.Dispose();
                }
            });
        }
        /// <summary>
        /// Drops null commands and anything submitted while not in service. The null check on
        /// commandQueue covers the period after the sender has disposed it.
        /// </summary>
        private void AddCommand(CRelaySocketCommand command)
        {
            if (this.serviceStatus != EServiceStatus.IN_SERVICE || command == null)
            {
                return;
            }

            lock (this.lockResource)
            {
                if (this.commandQueue != null)
                {
                    this.commandQueue.Add(command);
                }
            }
        }

        /// <summary>
        /// A null list is ignored, and the elements are added in list order.
        /// </summary>
        private void AddCommand(List<CRelaySocketCommand> commandList)
        {
            if (commandList == null)
            {
                return;
            }

            foreach (CRelaySocketCommand c in commandList)
            {
                AddCommand(c);
            }
        }

        /// <summary>
        /// Reads up to 4096 bytes per call, appends them to a memory stream and lets
        /// CMessageAnalyzer parse commands from it. Each parsed command is handled on this same
        /// task. A zero-length read or any read exception is treated as a disconnect.
        /// </summary>
        private void ReceiveMessageAsync()
        {
            Task.Factory.StartNew(
             delegate ()
             {
                 if (this.socket == null) { return; }
                 CMessageAnalyzer analyzer = new CMessageAnalyzer();
                 using (NetworkStream ns = this.socket.GetStream())
                 {
                     MemoryStream ms = new MemoryStream();
                     while (true)
                     {
                         Byte[] data = new Byte[BUF_SIZE];
                         Int32 numBytesRead = 0;
                         do
                         {
                             try
                             {
                                 numBytesRead = ns.Read(data, 0, data.Length);
                             }
                             catch (Exception)
                             {
                                 numBytesRead = 0;
                             }
                             if (numBytesRead == 0)
                             {
                                 // The session is reset first, which drops buffered data and
                                 // pending requests. The socket is then closed under lockSocket,
                                 // and the sender loop exits once it sees the socket gone.
                                 session.LocalDisconnectNotify();
                                 lock (this.lockSocket)
                                 {
                                     if (this.socket != null)
                                     {
                                         this.socket.Close();
                                         this.socket = null;
                                     }
                                 }
                                 // The device id and callback are captured before Close clears
                                 // them, so LOCAL_DISCONNECT still reaches the caller with the own
                                 // device id.
                                 String deviceId = this.myDeviceId;
                                 DRelaySocketNotification cb = this.notify;
                                 this.Close();
                                 NotifyCallback(cb, ERelaySocketNotification.LOCAL_DISCONNECT, deviceId);
                                 return;
                             }

                             ms.Write(data, 0, numBytesRead);

                             // Writing left the position at the end, so it is rewound for the
                             // analyzer to read from the start.
                             ms.Position = 0;
                             while (ms.Position < ms.Length)
                             {
                                 // The loop ends only once the analyzer has moved the position to
                                 // the end of the stream. Null results are skipped.
                                 CRelaySocketCommand command = analyzer.Analyze(ms);
                                 if (command != null)
                                 {
                                     HandleReceivedCommand(command);
                                 }
                             }
                             // Each read starts with a fresh stream, so nothing parsed earlier is
                             // carried into the next read.
                             ms = new MemoryStream();

                             //ns.DataAvailable is true, if elements are still on the socket receive buffer.
                         } while (ns.DataAvailable);
                     }
                 }
             });
        }

        /// <summary>
        /// Works out the notification n to report and updates the session and idle timer on the
        /// way. Leaving n as UNDEFINED suppresses the callback; this is how rejected session
        /// notifications and the server's LOCAL_DISCONNECT are kept from the caller.
        /// </summary>
        private void HandleReceivedCommand(CRelaySocketCommand command)
        {
            ERelaySocketNotification n = ERelaySocketNotification.UNDEFINED;
            switch (command.getType())
            {
                case ECommandType.NOTIFICATION:
                    // Ids that match no ERelaySocketNotification value leave n UNDEFINED and are
                    // ignored.
                    if (Enum.IsDefined(typeof(ERelaySocketNotification), (int)command.getId()))
                    {
                        n = (ERelaySocketNotification)command.getId();
                        switch (n)
                        {
                            case ERelaySocketNotification.LOCAL_CONNECT:
                                // Records the own device id, which KillASync and the
                                // LOCAL_DISCONNECT report use.
                                myDeviceId = command.DeviceId;
                                break;
                            case ERelaySocketNotification.SESSION_START:
                                // The session accepts this only from the device it requested.
                                // Acceptance starts the idle timer and hands buffered user data to
                                // the session's success callback.
                                if (session.SessionStartNotify(command))
                                {
                                    this.sessionStopTimeoutTimer.Start();
                                }
                                else
                                {
                                    n = ERelaySocketNotification.UNDEFINED;
                                }
                                break;
                            case ERelaySocketNotification.SESSION_STOP:
                                if (session.SessionStopNotify(command))
                                {
                                    // notification is correct.
                                    this.sessionStopTimeoutTimer.Stop();
                                }
                                else
                                {
                                    // notification is wrong, discarded
                                    n = ERelaySocketNotification.UNDEFINED;
                                }
                                break;
                            case ERelaySocketNotification.SESSION_FORCE_STOP:
                                // SESSION_FORCE_STOP can be handled as same as SESSION_STOP
                                if (session.SessionStopNotify(command))
                                {
                                    // notification is correct.
                                    this.sessionStopTimeoutTimer.Stop();
                                }
                                else
                                {
                                    // notification is wrong, discarded
                                    n = ERelaySocketNotification.UNDEFINED;
                                }
                                break;
                            case ERelaySocketNotification.LOCAL_DISCONNECT:
                                // server's local network is disconnected completely
                                session.LocalDisconnectNotify();
                                // The caller hears of LOCAL_DISCONNECT only from the receive task,
                                // when the socket read ends.
                                n = ERelaySocketNotification.UNDEFINED;
                                break;
                            case ERelaySocketNotification.SESSION_START_ERROR:
                                if (session.SessionStartErrorNotify(command))
                                {
                                    // notification is correct.
                                    sessionStopTimeoutTimer.Stop();
                                }
                                else
                                {
                                    // notification is wrong, discarded
                                    n = ERelaySocketNotification.UNDEFINED;
                                }
                                break;

                            // These values keep n unchanged and are reported as received.
                            case ERelaySocketNotification.RECEIVE:
                            case ERelaySocketNotification.SEND:
                            case ERelaySocketNotification.LOCAL_CONNECT_ERROR:
                            case ERelaySocketNotification.CONDUCTION_RESULT_OK:
                            case ERelaySocketNotification.CONDUCTION_RESULT_NG:
                            case ERelaySocketNotification.SESSION_FORCE_STOP_SUCCESS:
                            case ERelaySocketNotification.SESSION_FORCE_STOP_ERROR:
                            case ERelaySocketNotification.SEND_ERROR:
                            case ERelaySocketNotification.REPLY_TIMEOUT:
                            default:
                                break;
                        }
                    }
                    break;
                case ECommandType.RESPONSE:
                    // A RESPONSE with id 4208 is handled like a session start error and reported
                    // as SESSION_START_ERROR if the session accepts it. Other responses are not
                    // reported.
                    switch (command.getId())
                    {
                        case 4208:
                            if (session.SessionStartErrorNotify(command))
                            {
                                // notification is correct.
                                n = ERelaySocketNotification.SESSION_START_ERROR;
                                sessionStopTimeoutTimer.Stop();
                            }
                            else
                            {
                                // notification is wrong, discarded
                                n = ERelaySocketNotification.UNDEFINED;
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case ECommandType.CONNECTION:
                case ECommandType.FORCE:
                    // CONNECTION and FORCE commands arriving from the server are reported as
                    // BAD_COMMAND_ERROR.
                    n = ERelaySocketNotification.BAD_COMMAND_ERROR;
                    break;
                case ECommandType.USERDATA:
                    // The payload is queued for GetReceivedMessage before RECEIVE is reported, and
                    // the idle timer is restarted.
                    n = ERelaySocketNotification.RECEIVE;
                    lock (this.userDataQueue)
                    {
                        this.userDataQueue.Enqueue(command.UserData);
                    }
                    this.sessionStopTimeoutTimer.Stop();
                    this.sessionStopTimeoutTimer.Start();
                    break;
                default:
                    break;
            }
            if (n != ERelaySocketNotification.UNDEFINED)
            {
                // The report carries the device id of the received command.
                NotifyCallback(n, command.DeviceId);
            }
        }

        private void NotifyCallback(ERelaySocketNotification notification, String deviceId)
        {
            this.NotifyCallback(this.notify, notification, deviceId);
        }
        /// <summary>
        /// Each callback runs on its own thread-pool task, so callbacks never block the receive
        /// loop but may run in a different order from the commands.
        /// </summary>
        private void NotifyCallback(DRelaySocketNotification callback, ERelaySocketNotification notification, String deviceId)
        {
            Task.Factory.StartNew(
            () =>
            {
                if (callback != null)
                {
                    callback(notification, deviceId);
                }
            });
        }

        /// <summary>
        /// Cancelling the token source wakes the sender from Take so it exits. The port, device id
        /// and callback are then reset, the status returns to NOT_IN_SERVICE, the idle timer stops,
        /// and unread received data is discarded.
        /// </summary>
        private void Close()
        {
            lock (this.lockResource)
            {
                if (this.cancelSource != null)
                {
                    this.cancelSource.Cancel();
                    this.cancelSource.Dispose();
                    this.cancelSource = null;
                }
                this.portNumber = 0;
                this.myDeviceId = null;
                this.notify = delegate (ERelaySocketNotification n, String d) { };
                this.serviceStatus = EServiceStatus.NOT_IN_SERVICE;
                this.sessionStopTimeoutTimer.Stop();
            }
            lock (userDataQueue)
            {
                userDataQueue.Clear();
            }
        }
    }
}
