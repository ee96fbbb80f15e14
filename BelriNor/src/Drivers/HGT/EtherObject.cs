/*
 * Gives process-wide access to a remote object reached over .NET Remoting IPC. The static Instance
 * property registers an IPC client channel on first use and returns a proxy for the object
 * published under SERVERID and HANDRER. Because the class derives from MarshalByRefObject, its
 * ServerPort list is reached by reference through that proxy.
 */
using System;
using System.Collections.Generic;

namespace BelriNor.Drivers.HGT
{
  /// <summary>
  /// Ether通信のカスタマイズクラス
  /// </summary>
  public class EtherObject : MarshalByRefObject
  {
    /// <summary>
    /// 定型文字列定義
    /// </summary>
    public const string SERVERID = "{AD234CC5-F032-4785-B694-1866590D536B}";

    /// <summary>
    /// 定型文字列定義
    /// </summary>
    public const string HANDRER = "handler";

    /// <summary>
    /// ポートリスト
    /// </summary>
    public List<Tuple<int, string>> ServerPort { get; set; } = new List<Tuple<int, string>>();

    /// <summary>
    /// インスタンス
    /// </summary>
    private static EtherObject instance;

    /// <summary>
    /// インスタンス
    /// </summary>
    public static EtherObject Instance
    {
      get
      {
        // The channel is registered only on this first access, and later reads return the cached
        // proxy.
        if (instance == null)
        {
          var channelServer = new System.Runtime.Remoting.Channels.Ipc.IpcClientChannel();
          System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(channelServer, true);

          instance = (EtherObject)Activator.GetObject(typeof(EtherObject),
                                                    "ipc://" + EtherObject.SERVERID + "/" + EtherObject.HANDRER);
        }

        return instance;
      }
    }
  }
}
