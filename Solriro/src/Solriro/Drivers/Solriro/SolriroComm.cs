/*
 * Sends queued broadcast commands over UDP from a chosen local IPv4 address and sorts incoming
 * replies into one queue per command code. Start binds a UdpClient and starts a worker thread. On
 * each pass the worker sleeps 1 ms, receives at most one datagram, gives it to the first command
 * type whose ValidResponse accepts it and queues the parsed reply under that code's key, then
 * sends at most one queued command. Callers queue sends, poll GetRecvQueueCount, take replies by
 * code, and call Stop to end the thread and close the socket. The send queue and each receive
 * queue have their own lock, because the worker and the callers use them at the same time.
 */
using Solriro.Types;
using AldaTia.Logs;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Solriro.Drivers.Solriro
{
    internal class SolriroComm
    {
        /// <summary>
        /// Both are null until Start succeeds and are set back to null by Stop; the worker loop
        /// takes both being null as its signal to exit.
        /// </summary>
        UdpClient client = null;
        Thread thread = null;

        Queue<BroadcastCommand> sendQueue = new Queue<BroadcastCommand>();
        /// <summary>
        /// Keys come from GetQueueAccessKey. Every key is added in the constructor and never
        /// removed, so afterwards the dictionaries are only read and need no lock of their own.
        /// </summary>
        Dictionary<ushort, Queue<BroadcastCommand>> recvQueues = new Dictionary<ushort, Queue<BroadcastCommand>>();
        Dictionary<ushort, object> recvQueueLockObjects = new Dictionary<ushort, object>();

        /// <summary>
        /// Every command goes to the limited broadcast address on port 9090 (the setting
        /// ConetManager.BroadcastEndPoint, taken when the comm is created); replies are accepted
        /// from any sender.
        /// </summary>
        IPEndPoint remoteEp = global::Solriro.Models.Managers.ConetManager.Instance.BroadcastEndPoint;

        /// <summary>
        /// Set only after the UdpClient is created, so it stays null if Start fails.
        /// </summary>
        public IPAddress IPAddress
        {
            get;
            private set;
        }

        /// <summary>
        /// Wd keys put the code in the high byte and Solriro keys are 0x30nn, so the two families
        /// stay apart only while Wd codes are not 0x30; a duplicate key makes Add throw here.
        /// </summary>
        public SolriroComm()
        {
            // Queues exist only for these ten codes; using any other code throws
            // KeyNotFoundException from the dictionary indexer.
            CreateRecvQueue(GetQueueAccessKey(ConetEnums.WdCommandCode.Search));
            CreateRecvQueue(GetQueueAccessKey(ConetEnums.WdCommandCode.IpSetting));

            CreateRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.Search));
            CreateRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.SimpleSearch));
            CreateRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.RegisterWrite));
            CreateRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.RegisterRead));
            CreateRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.FileGetList));
            CreateRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.FileDownload));
            CreateRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.FileUpload));
            CreateRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.FileDelete));
        }

        public bool Start(string localIp)
        {
            // インスタンス生成
            IPAddress localIpAddress = new IPAddress(0);
            // If parsing fails, the method returns false before any socket is created.
            if (IPAddress.TryParse(localIp, out localIpAddress) == false)
            {
                ConetLog.Print(LogLevels.Err, LogTypes.Communication,
                    $"IP Addressが有効ではありません。[IP Address]:{localIp}");
                return false;
            }

            // Loopback and non-IPv4 addresses are refused before the socket is bound.
            if (IPAddress.IsLoopback(localIpAddress) || localIpAddress.AddressFamily != AddressFamily.InterNetwork)
            {
                ConetLog.Print(LogLevels.Err, LogTypes.Communication,
                    "IP Addressが\"ローカルホスト\"、または\"IPv4\"ありません。" +
                    $"[IP Address]:{localIpAddress}");
                return false;
            }

            try
            {
                // Port 0 lets the operating system choose a free local port on the given address.
                client = new UdpClient(new IPEndPoint(localIpAddress, 0));
                if (client == null || client.Client == null)
                {
                    ConetLog.Print(LogLevels.Err, LogTypes.Communication,
                        "UdpClientがnull、またはUdpClient.clientがnullのため、クライアントを正しく生成されませんでした。");
                    return false;
                }

                IPAddress = localIpAddress;
                // Without this flag, sending to the broadcast endpoint fails with a
                // SocketException.
                client.Client.EnableBroadcast = true;

                // The thread starts only after client is ready, because CommThread reads client on
                // its first pass.
                thread = new Thread(CommThread);
                thread.Start();
            }
            catch (Exception exception)
            {
                // A failure while creating or configuring the client lands here before any worker
                // thread is running, and Start returns false.
                ConetLog.Print(LogLevels.Err, LogTypes.Communication,
                    $"UdpClient生成中にExceptionが発生しました。\n" + exception.Message);
                return false;
            }

            return true;
        }

        public void Stop()
        {
            if (thread != null)
            {
                // Both fields are cleared so that the worker's catch block, seeing thread and
                // client null, leaves its loop.
                thread.Abort();
                thread = null;
            }

            if (client != null)
            {
                client.Close();
                client = null;
            }
        }

        public void EnqueueSendCommand(BroadcastCommand c)
        {
            // Locked, since the worker thread dequeues from this queue concurrently.
            lock (sendQueue)
            {
                sendQueue.Enqueue(c);
            }
        }

        /// <summary>
        /// Queue.Dequeue throws InvalidOperationException on an empty queue, so callers check
        /// GetRecvQueueCount first.
        /// </summary>
        public BroadcastCommand DeqeueRecvQueue(ConetEnums.ConetCommandCode code)
        {
            return DeqeueRecvQueue(GetQueueAccessKey(code));
        }

        public BroadcastCommand DeqeueRecvQueue(ConetEnums.WdCommandCode code)
        {
            return DeqeueRecvQueue(GetQueueAccessKey(code));
        }

        public int GetRecvQueueCount(ConetEnums.ConetCommandCode code)
        {
            return GetRecvQueueCount(GetQueueAccessKey(code));
        }

        public int GetRecvQueueCount(ConetEnums.WdCommandCode code)
        {
            return GetRecvQueueCount(GetQueueAccessKey(code));
        }

        public void ClearRecvQueue(ConetEnums.ConetCommandCode code)
        {
            ClearRecvQueue(GetQueueAccessKey(code));
        }

        public void ClearRecvQueue(ConetEnums.WdCommandCode code)
        {
            ClearRecvQueue(GetQueueAccessKey(code));
        }

        /// <summary>
        /// ローカルのIPアドレスを返します
        /// </summary>
        public string GetLocalIpAddress()
        {
            // Works only after Start has succeeded; before that, client is null.
            var localEp = client.Client.LocalEndPoint as IPEndPoint;
            return localEp?.Address.ToString();
        }

        private void CreateRecvQueue(ushort key)
        {
            recvQueues.Add(key, new Queue<BroadcastCommand>());
            recvQueueLockObjects.Add(key, new object());
        }

        private void EnqueueRecvQueue(ushort key, BroadcastCommand command)
        {
            // Each code has its own lock object, so a caller polling one code does not wait on
            // another code's queue.
            lock (recvQueueLockObjects[key])
            {
                recvQueues[key].Enqueue(command);
            }
        }

        private BroadcastCommand DeqeueRecvQueue(ushort key)
        {
            lock (recvQueueLockObjects[key])
            {
                return recvQueues[key].Dequeue();
            }
        }

        private int GetRecvQueueCount(ushort key)
        {
            lock (recvQueueLockObjects[key])
            {
                return recvQueues[key].Count;
            }
        }

        private void ClearRecvQueue(ushort key)
        {
            lock (recvQueueLockObjects[key])
            {
                recvQueues[key].Clear();
            }
        }

        private ushort GetQueueAccessKey(ConetEnums.ConetCommandCode code)
        {
            // Example: a Conet code with value 5 maps to 0x3005; the cast to byte keeps only the
            // low 8 bits of the enum value.
            return (ushort) (0x3000 | (byte) code);
        }
        private ushort GetQueueAccessKey(ConetEnums.WdCommandCode code)
        {
            // Example: a Wd code with value 1 maps to 0x0100, so the low byte is always zero.
            return (ushort) ((byte) code << 8);
        }


        private void Broadcast(byte[] command)
        {
            // 送信
            try
            {
                // Any exception from Send is logged and swallowed, so that command is dropped
                // without a retry.
                client.Send(command, command.Length, remoteEp);
            }
            catch
            {
                // V6対応未対応
                ConetLog.Print(LogLevels.Error, LogTypes.Communication,
                    "IPv6機器は未対応");
            }
        }

        private void CommThread()
        {
            while (true)
            {
                try
                {
                    // Sleeping 1 ms per pass stops the loop from spinning; each pass handles at
                    // most one receive and one send.
                    Thread.Sleep(1);

                    // Receive is called only when data is waiting, so it does not block and the
                    // send queue keeps draining.
                    if (client.Available > 0)
                    {
                        IPEndPoint remote = null;
                        var receive = client.Receive(ref remote);
                        // The time is taken right after the datagram arrives and is passed into
                        // the reply object.
                        var receiveTime = DateTime.Now;

                        // The checks run in this order and the first match wins, so a datagram
                        // accepted by two ValidResponse methods goes to the earlier queue; a
                        // datagram matching none is discarded.
                        if (WdSearchCommand.ValidResponse(receive))
                        {
                            EnqueueRecvQueue(GetQueueAccessKey(ConetEnums.WdCommandCode.Search),
                                new WdSearchCommand(receive, receiveTime));
                        }
                        else if (WdIpSettingCommand.ValidResponse(receive))
                        {
                            EnqueueRecvQueue(GetQueueAccessKey(ConetEnums.WdCommandCode.IpSetting),
                                new WdIpSettingCommand(receive, receiveTime));
                        }
                        else if (SolriroSearchCommand.ValidResponse(receive))
                        {
                            EnqueueRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.Search),
                                new SolriroSearchCommand(receive, receiveTime));
                        }
                        else if (ConetSimpleSearchCommand.ValidResponse(receive))
                        {
                            EnqueueRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.SimpleSearch),
                                new ConetSimpleSearchCommand(receive, receiveTime));
                        }
                        else if (SolriroRegisterWriteCommand.ValidResponse(receive))
                        {
                            EnqueueRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.RegisterWrite),
                                new SolriroRegisterWriteCommand(receive, receiveTime));
                        }
                        else if (SolriroRegisterReadCommand.ValidResponse(receive))
                        {
                            EnqueueRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.RegisterRead),
                                new SolriroRegisterReadCommand(receive, receiveTime));
                        }
                        else if (ConetFileGetListCommand.ValidResponse(receive))
                        {
                            EnqueueRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.FileGetList),
                                new ConetFileGetListCommand(receive, receiveTime));
                        }
                        else if (ConetFileDownloadCommand.ValidResponse(receive))
                        {
                            EnqueueRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.FileDownload),
                                new ConetFileDownloadCommand(receive, receiveTime));
                        }
                        else if (ConetFileUploadCommand.ValidResponse(receive))
                        {
                            EnqueueRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.FileUpload),
                                new ConetFileUploadCommand(receive, receiveTime));
                        }
                        else if (ConetFileDeleteCommand.ValidResponse(receive))
                        {
                            EnqueueRecvQueue(GetQueueAccessKey(ConetEnums.ConetCommandCode.FileDelete),
                                new ConetFileDeleteCommand(receive, receiveTime));
                        }

                    }

                    // Count is read without the lock. Only this thread dequeues, so a nonzero
                    // count seen here still has an item once the lock is taken.
                    if (sendQueue.Count != 0)
                    {
                        BroadcastCommand c;
                        lock (sendQueue)
                        {
                            c = sendQueue.Dequeue();
                        }
                        // One command is sent per pass, so a backlog drains at about one command
                        // per loop iteration.
                        Broadcast(c.GetBytes());
                    }
                }
                catch (Exception exception)
                {
                    // After Stop clears both fields, the next pass throws on the null client and
                    // this check ends the loop; any other exception is logged and the loop keeps
                    // running.
                    if (thread == null && client == null)
                    {
                        ConetLog.Print(LogLevels.Err, LogTypes.Communication,
                            $"スレッドが終了しているのでループ関数を抜けます。");
                        break;
                    }

                    ConetLog.Print(LogLevels.Err, LogTypes.Communication,
                        exception.Message);
                }
            }
        }
    }
}
