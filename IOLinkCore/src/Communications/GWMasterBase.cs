/*
 * Holds what every gateway master shares: the port list, a per-port store of the latest response
 * for each command, and device and master events raised from incoming data. Subclasses fill Ports
 * and feed parsed frames to OnDataReceived. Waiting code reads Results and sizes its wait with
 * GetTimeout from a shared table, which the first master constructed fills. GetPortMode and
 * GetPortConfig simply query each port in turn.
 */
using IOLinkCore.Communications.Requests;
using IOLinkCore.Communications.Responses;
using System;
using System.Collections.Generic;

namespace IOLinkCore.Communications
{
    /// <summary>
    /// GWMaster機器の基本操作を定義
    /// </summary>
    public abstract class GWMasterBase : IGWMaster
    {
        /// <summary>
        /// Every command in the table gets this same value, so a wait covering n commands lasts n
        /// times 6000.
        /// </summary>
        public const int ReceiveTimeout = 6000;

        /// <summary>
        /// Static and shared by all masters; it stays empty until the first constructor runs.
        /// </summary>
        private static Dictionary<HeaderCommand, int> commandTimeoutDictionary = new Dictionary<HeaderCommand, int>();

        /// <summary>
        /// 処理結果が置かれるキュー
        /// </summary>
        internal Dictionary<byte, Dictionary<HeaderCommand, Response>> Results { get; } = new Dictionary<byte, Dictionary<HeaderCommand, Response>>();

        /// <summary>
        /// IOLinkMaster格納変数生成
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="portCount">起動しているポート数</param>
        public GWMasterBase(string name, byte portCount)
        {
            // Only the first construction fills the table; later masters reuse it.
            if (commandTimeoutDictionary.Count == 0)
            {
                commandTimeoutDictionary.Add(HeaderCommand.ALINIT, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.ALWRITE, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.ALREAD, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.ALCONTROL, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.PDOUTPUTWRITE, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.PDINPUTREAD, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.PDWRITE, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.PDREAD, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.PDOUTISVALID, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.PDINISVALED, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.ALEVENTIND, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.ALEVENTCONF, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.PORTCONFIG, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.PORTMODE, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.PORTSTATUS, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.LOCALEVENT, ReceiveTimeout);
                // The replies GWPortBase waits for.
                commandTimeoutDictionary.Add(HeaderCommand.GETMODE, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.SETPORTCONFIG, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.GETPORTCONFIG, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.ALREADCON, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.ALREADERR, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.ALWRITECON, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.ALWRITEERR, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.READPROCESSDATA, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.READPROCESSDATAOUTPUTS, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.WRITEPROCESSDATA, ReceiveTimeout);
                commandTimeoutDictionary.Add(HeaderCommand.DS_COMMAND, ReceiveTimeout);
            }
            Name = name;
            PortCount = portCount;
            // Creates one inner dictionary for each port number from 0 to portCount - 1. Responses
            // tagged with any other port number are dropped on arrival.
            for (byte i = 0; i < portCount; i += 1)
            {
                Results[i] = new Dictionary<HeaderCommand, Response>();
            }
        }

        public event Action<DeviceEvent> DeviceEventHandler;

        public event Action<MasterEvent> MasterEventHandler;

        public abstract void Connect();

        public abstract void Disconnect();

        /// <summary>
        /// 接続しているポート数
        /// </summary>
        public byte PortCount { get; private set; }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// 通信中かどうか
        /// </summary>
        public virtual bool IsConnected { get; protected set; }

        /// <summary>
        /// ポート毎の情報情報
        /// </summary>
        public IGWPort[] Ports { get; protected set; }

        /// <summary>
        /// 指定したコマンドから
        /// 処理結果取得時に返却されてくるまでのタイムアウト時間を取得
        /// </summary>
        /// <param name="expectedCommands"></param>
        /// <returns></returns>
        public static int GetTimeout(List<HeaderCommand> expectedCommands)
        {
            int resultTimeout = 0;
            // Sums the entries, so GETMODE plus GETPORTCONFIG gives 12000. A command missing from
            // the table throws KeyNotFoundException, and so does any command before the first
            // master exists.
            expectedCommands.ForEach(command => resultTimeout += commandTimeoutDictionary[command]);

            return resultTimeout;
        }

        /// <summary>
        /// PortMode情報取得リクエスト
        /// </summary>
        /// <returns></returns>
        public virtual List<PortMode> GetPortMode()
        {
            var ressponseList = new List<PortMode>();
            // Ports are queried one after another, so the total time is the sum of every port's
            // call. A port whose GetMode returns null adds a null entry, which keeps list
            // positions in step with port order.
            foreach (IGWPort port in this.Ports)
            {
                ressponseList.Add(port.GetMode());
            }

            return ressponseList;
        }

        /// <summary>
        /// PortConfig情報取得リクエスト
        /// </summary>
        /// <returns></returns>
        public virtual List<PortConfig> GetPortConfig()
        {
            var responseList = new List<PortConfig>();
            foreach(IGWPort port in this.Ports)
            {
                responseList.Add(port.GetPortConfig());
            }
            return responseList;
        }

        protected void OnDataReceived(byte[] header, byte[] body)
        {
            var response = new Response(header, body);
            // Responses tagged with a port that has no Results entry are discarded before any
            // event fires.
            if (!Results.ContainsKey(response.Header.Port))
            {
                return;
            }
            lock (Results[response.Header.Port])
            {
                // Only the latest response per command is kept; an earlier unread one for the same
                // command is overwritten.
                Results[response.Header.Port][response.Header.Command] = response;
            }
            // Events are raised on the thread that delivered the data, after the response has been
            // stored.
            switch (response.Header.Command)
            {
                case HeaderCommand.ALEVENTIND:
                    DeviceEventHandler?.Invoke(new DeviceEvent(response.Header.Port, (EventIndBody)response.Body));
                    break;

                case HeaderCommand.LOCALEVENT:
                    MasterEventHandler?.Invoke(new MasterEvent(response.Header.Port, (LocalEventBody)response.Body));
                    break;
            }
        }
    }
}
