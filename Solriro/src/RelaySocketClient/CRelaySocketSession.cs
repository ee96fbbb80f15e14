/*
 * Tracks a single relay session through three states: stopped, start requesting and started. It
 * turns session actions into lists of CONNECTION commands for the client to queue rather than
 * sending anything itself. User data for a device without a started session is buffered in
 * messageList and triggers a start request. When the server's start, error or stop notification
 * arrives for the requested device, or the request timer expires, the buffer goes to the success
 * or failure callback. Every public method and the timer handler lock on the instance, and the
 * callbacks run while that lock is held.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace RelaySocketClient
{
    class CRelaySocketSession
    {
        /// <summary>
        /// Converted to milliseconds for the timer, so 15 seconds becomes 15000 ms.
        /// </summary>
        private const double DEFAULT_REQUEST_TIMEOUT = 15.0;        //start session request timeout

        public ESessionState State { get; private set; }
        public String RequestToDevice { get; private set; }
        public String PartnerDevice { get; private set; }

        /// <summary>
        /// Holds user data commands waiting for a session to start. It can hold commands for
        /// several devices.
        /// </summary>
        private List<CRelaySocketCommand> messageList;
        private Timer requestTimeoutTimer;
        private DRelaySocketSessionCallback startCallback;
        private DRelaySocketSessionCallback startErrorCallback;

        public CRelaySocketSession(DRelaySocketSessionCallback success, DRelaySocketSessionCallback failed, double timeoutSecond = DEFAULT_REQUEST_TIMEOUT)
        {
            this.State = ESessionState.SESSION_STOPPED;
            this.RequestToDevice = null;
            this.PartnerDevice = null;
            this.messageList = new List<CRelaySocketCommand>();
            this.requestTimeoutTimer = new Timer(timeoutSecond * 1000);
            this.requestTimeoutTimer.Elapsed += TimeoutHandler;
            this.requestTimeoutTimer.AutoReset = false;
            this.startCallback = success;
            this.startErrorCallback = failed;
        }

        /// <summary>Start session sequence</summary>
        /// <param name="msg">message counterpart to be connected</param>
        /// <returns>List of command to be enqueued to relay socket server's queue</returns>
        public List<CRelaySocketCommand> Start(CRelaySocketCommand msg)
        {
            // Only msg.DeviceId is used. From STOPPED it emits one 8194 command and starts the
            // request timer. When a different device is currently requested or is the partner, it
            // emits 8197 for the current device, then 8194 for the new one, and restarts the
            // timer. For the same device it returns an empty list.
            List<CRelaySocketCommand> c = new List<CRelaySocketCommand>();
            lock (this)
            {
                switch (this.State)
                {
                    case ESessionState.SESSION_STOPPED:
                        c.Add(CRelaySocketCommand.GetInstance(ECommandType.CONNECTION, 8194, msg.DeviceId, null));
                        this.requestTimeoutTimer.Start();
                        this.RequestToDevice = msg.DeviceId;
                        this.State = ESessionState.SESSION_START_REQUESTING;
                        break;
                    case ESessionState.SESSION_START_REQUESTING:
                        if (this.RequestToDevice != msg.DeviceId)
                        {
                            c.Add(CRelaySocketCommand.GetInstance(ECommandType.CONNECTION, 8197, this.RequestToDevice, null));
                            // Stopping before starting makes the new request get the full timeout.
                            this.requestTimeoutTimer.Stop();
                            c.Add(CRelaySocketCommand.GetInstance(ECommandType.CONNECTION, 8194, msg.DeviceId, null));
                            this.requestTimeoutTimer.Start();
                            this.RequestToDevice = msg.DeviceId;
                            this.State = ESessionState.SESSION_START_REQUESTING;
                        }
                        break;
                    case ESessionState.SESSION_STARTED:
                        if (!isSameSession(msg))
                        {
                            c.Add(CRelaySocketCommand.GetInstance(ECommandType.CONNECTION, 8197, this.PartnerDevice, null));
                            this.requestTimeoutTimer.Stop();
                            c.Add(CRelaySocketCommand.GetInstance(ECommandType.CONNECTION, 8194, msg.DeviceId, null));
                            this.requestTimeoutTimer.Start();
                            this.RequestToDevice = msg.DeviceId;
                            this.State = ESessionState.SESSION_START_REQUESTING;
                        }
                        break;
                }
            }
            return c;
        }

        /// <summary>Returned List shows commnads to be added to relay socket server's queue</summary>
        public List<CRelaySocketCommand> Stop(CRelaySocketCommand msg = null)
        {
            // While requesting, it always emits 8197 for the requested device, whatever msg is.
            // While started, it does so only when msg is null or names the partner. The state does
            // not change here; it changes when the server's stop notification reaches
            // SessionStopNotify.
            List<CRelaySocketCommand> c = new List<CRelaySocketCommand>();
            lock (this)
            {
                switch (this.State)
                {
                    case ESessionState.SESSION_START_REQUESTING:
                        c.Add(CRelaySocketCommand.GetInstance(ECommandType.CONNECTION, 8197, this.RequestToDevice, null));
                        this.requestTimeoutTimer.Stop();
                        break;
                    case ESessionState.SESSION_STARTED:
                        if (msg == null || isSameSession(msg))
                        {
                            c.Add(CRelaySocketCommand.GetInstance(ECommandType.CONNECTION, 8197, this.PartnerDevice, null));
                            this.requestTimeoutTimer.Stop();
                        }
                        break;
                    case ESessionState.SESSION_STOPPED:
                        break;
                }
            }
            return c;
        }

        /// <summary>
        /// Buffer userdata command or add start command to commandqueue.
        /// Returned List shows commnad to be added to relay socket server's queue
        /// </summary>
        public List<CRelaySocketCommand> HandleUserDataCommand(CRelaySocketCommand msg)
        {
            // Returns the command itself when the session with its device is started. Otherwise it
            // buffers the command and returns what Start produces, which is empty when a request
            // to that device is already pending.
            lock (this)
            {
                if (this.State == ESessionState.SESSION_STARTED && isSameSession(msg))
                {
                    return new List<CRelaySocketCommand> { msg };
                }
                else
                {
                    this.messageList.Add(msg);
                    return Start(msg);
                }
            }
        }

        /// <summary>Notification processing when start request successfuly</summary>
        /// <returns>true : notification successfuly, false : the notification is illegal from the partner device</returns>
        public bool SessionStartNotify(CRelaySocketCommand notify)
        {
            // Accepted only while requesting and only from the requested device. Partner and state
            // are set and RequestToDevice is cleared before the callback runs. The buffer is
            // copied and cleared first because the client's callback feeds some commands back
            // through HandleUserDataCommand, which adds to messageList.
            bool result = false;
            lock (this)
            {
                switch (this.State)
                {
                    case ESessionState.SESSION_START_REQUESTING:
                        if (this.RequestToDevice == notify.DeviceId)
                        {
                            this.requestTimeoutTimer.Stop();
                            this.PartnerDevice = notify.DeviceId;
                            this.State = ESessionState.SESSION_STARTED;
                            List<CRelaySocketCommand> clone = new List<CRelaySocketCommand>(this.messageList);
                            this.messageList.Clear();
                            this.RequestToDevice = null;
                            this.startCallback(clone);
                            result = true;
                        }
                        break;

                    case ESessionState.SESSION_STOPPED:
                    case ESessionState.SESSION_STARTED:
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>Notification processing when start request failed</summary>
        /// <returns>true : notification successfuly, false : the notification is illegal from the partner device</returns>
        public bool SessionStartErrorNotify(CRelaySocketCommand notify)
        {
            // Accepted only while requesting and only from the requested device. RequestToDevice
            // is cleared after the failure callback, so the callback can still read which device
            // failed.
            bool result = false;
            lock (this)
            {
                switch (this.State)
                {
                    case ESessionState.SESSION_START_REQUESTING:
                        if (this.RequestToDevice == notify.DeviceId)
                        {
                            this.requestTimeoutTimer.Stop();
                            this.PartnerDevice = null;
                            this.State = ESessionState.SESSION_STOPPED;
                            List<CRelaySocketCommand> clone = new List<CRelaySocketCommand>(this.messageList);
                            this.messageList.Clear();
                            this.startErrorCallback(clone);
                            this.RequestToDevice = null;
                            result = true;
                        }
                        break;

                    case ESessionState.SESSION_STOPPED:
                    case ESessionState.SESSION_STARTED:
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>Notification to stop session.</summary>
        /// <returns>true : notification successfuly, false : the notification is illegal from the partner device</returns>
        public bool SessionStopNotify(CRelaySocketCommand notify)
        {
            // While requesting, a stop from the requested device is handled like a start error.
            // While started, only a stop from the partner is accepted, and it resets the fields
            // without any callback.
            bool result = false;
            lock (this)
            {
                switch (this.State)
                {
                    case ESessionState.SESSION_START_REQUESTING:
                        if (this.RequestToDevice == notify.DeviceId)
                        {
                            this.requestTimeoutTimer.Stop();
                            this.PartnerDevice = null;
                            this.State = ESessionState.SESSION_STOPPED;
                            List<CRelaySocketCommand> clone = new List<CRelaySocketCommand>(this.messageList);
                            this.messageList.Clear();
                            this.startErrorCallback(clone);
                            this.RequestToDevice = null;
                            result = true;
                        }
                        break;

                    case ESessionState.SESSION_STARTED:
                        if (this.PartnerDevice == notify.DeviceId)
                        {
                            this.requestTimeoutTimer.Stop();
                            this.RequestToDevice = null;
                            this.PartnerDevice = null;
                            this.State = ESessionState.SESSION_STOPPED;
                            result = true;
                        }
                        break;
                    case ESessionState.SESSION_STOPPED:
                        break;
                }
            }
            return result;
        }

        /// <summary>Notification processing for local disconnect event.</summary>
        public void LocalDisconnectNotify()
        {
            // Resets to STOPPED whatever the current state is, and drops buffered commands without
            // calling either callback.
            lock (this)
            {
                this.requestTimeoutTimer.Stop();
                this.PartnerDevice = null;
                this.State = ESessionState.SESSION_STOPPED;
                this.messageList.Clear();
                this.RequestToDevice = null;
            }
        }

        /// <summary>
        /// Returns false whenever no partner is set.
        /// </summary>
        public bool isSameSession(CRelaySocketCommand cmd)
        {
            if (this.PartnerDevice == null) { return false; }
            return cmd.DeviceId == this.PartnerDevice;
        }

        /// <summary>
        /// Runs on a timer thread once the request timeout elapses. It acts only if a request is
        /// still pending, and then does the same as an accepted start error.
        /// </summary>
        private void TimeoutHandler(System.Object sender, ElapsedEventArgs e)
        {
            lock (this)
            {
                switch (this.State)
                {
                    case ESessionState.SESSION_START_REQUESTING:
                        // fail to send start session request.
                        this.requestTimeoutTimer.Stop();
                        this.PartnerDevice = null;
                        this.State = ESessionState.SESSION_STOPPED;
                        List<CRelaySocketCommand> clone = new List<CRelaySocketCommand>(this.messageList);
                        this.messageList.Clear();
                        this.startErrorCallback(clone);
                        this.RequestToDevice = null;
                        break;
                    case ESessionState.SESSION_STOPPED:
                    case ESessionState.SESSION_STARTED:
                    default:
                        break;
                }
            }
        }
    }
}
