/*
 * Shares one remotable data object between processes over a .NET Remoting IPC channel. The server
 * constructor creates an IpcCommData that holds two callbacks. It publishes that object under a
 * fixed URI on the named port and registers a sponsor with its lease. The client constructor
 * registers a client channel and obtains a proxy to the same URI, so its calls (set the selected
 * device, raise add-device) run on the server's object and fire the server's callbacks. Each
 * wrapper method catches exceptions and returns false, which is how a lost or never-made
 * connection shows up to callers.
 */
using System;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;

using AldaTia.Logs;

using Solriro.Models;

namespace Solriro.Drivers.IPC
{
    /// <summary>
    /// IPC通信に使用する共通データクラス
    /// </summary>
    public class IpcCommData : MarshalByRefObject
    {
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="addDeviceEventAction">Add Deviceのevent処理</param>
        /// <param name="deviceSelectedChangedEventAction">機器選択中が変更されたevent処理</param>
        public IpcCommData( Action<Device> addDeviceEventAction, Action<Device> deviceSelectedChangedEventAction ){
            // The callbacks can only be supplied here, because the events are private. When the
            // object is reached through a proxy, they run in the process that created it.
            this.IpcDeviceAddEvent = addDeviceEventAction;
            this.IpcDeviceSelectedChanged = deviceSelectedChangedEventAction;
        }

        /// <summary>
        /// Device追加処理のイベント
        /// </summary>
        private event Action<Device> IpcDeviceAddEvent;

        /// <summary>
        /// 選択中の機器変更処理のイベント
        /// </summary>
        private event Action<Device> IpcDeviceSelectedChanged; 


        /// <summary>
        /// 現在選択中の機器情報
        /// </summary>
        public Device SelectedDevice { get; set; }

        /// <summary>
        /// 通信チェック用　カウンタ
        /// </summary>
        public int Counter{ get; set; }

        /// <summary>
        /// 製品情報
        /// </summary>
        private System.Collections.Generic.Dictionary<int, Product> ProductInfo { get { return Models.Managers.ConetManager.Instance.ProductInfo; } }
        
        /// <summary>
        /// 選択中の機器が変更されたことに対応したイベント
        /// </summary>
        /// <param name="device">選択された機器</param>
        public void OnIpcDeviceSelectedChanged( Device device ){
            // A null action passed to the constructor leaves the event empty, so the notification
            // is silently skipped.
            if( this.IpcDeviceSelectedChanged != null ){
                this.IpcDeviceSelectedChanged( device );
            }
        }
        
        /// <summary>
        /// [Add Device]ボタン押下に対応したイベント
        /// </summary>
        /// <param name="device">追加する機器</param>
        public void OnIpcDeviceAddEvent( Device device ){
            if( this.IpcDeviceAddEvent != null ){
                this.IpcDeviceAddEvent( device );
            }
        }
    }

    /// <summary>
    /// IPC通信クラス
    /// </summary>
    public class IpcComm
    {
        /// <summary>
        /// 通信用のベースとなる名前
        /// </summary>
        private const string DefaultUriName = "MarshalByRefObject" ;

        /// <summary>
        /// IPC通信に使用する共通データ
        /// </summary>
        private readonly IpcCommData ipcCommData;
        
        /// <summary>
        /// サーバモード用　初期化
        /// </summary>
        /// <param name="portName">サーバと通信するポート名</param>
        /// <param name="addDeviceEventAction">Add Deviceのevent処理</param>
        /// <param name="deviceSelectedChangedEventAction">機器選択中が変更されたevent処理</param>
        public IpcComm( string portName, Action<Device> addDeviceEventAction, Action<Device> deviceSelectedChangedEventAction ){
            // The object is created outside the try block. If registering or publishing fails, the
            // field still holds a local, unpublished object, and the wrapper methods keep working
            // against it in-process.
            ipcCommData = new IpcCommData( addDeviceEventAction, deviceSelectedChangedEventAction );
            
            try{
                // The second argument enables channel security; the client constructor registers
                // its channel with the same setting.
                ChannelServices.RegisterChannel( new IpcServerChannel( portName) , true );
                RemotingServices.Marshal( this.ipcCommData, DefaultUriName );

                // A sponsor registered on the lease is asked to renew it when it expires. Without
                // one, the remoted object would be disconnected after the default lease time.
                var sponsor = new InfiniteSponsor();
                var lease = (ILease)this.ipcCommData.InitializeLifetimeService();
                lease.Register( sponsor );
            }catch(Exception ex){
                // Only the message is logged and the constructor returns normally, so a failed
                // publish is not visible from the resulting object.
                ConetLog.Print( LogLevels.Error, LogTypes.Console_LogFile, ex.Message );
            }
        }
        
        /// <summary>
        /// クライアントモード用　初期化
        /// </summary>
        /// <param name="portName">サーバと通信するポート名</param>
        public IpcComm( string portName ){
            // Activator.GetObject builds a proxy without contacting the server, so a missing
            // server is only detected on the first member access, such as IsConnect.
            try{
                ChannelServices.RegisterChannel( new IpcClientChannel() , true );
                // The URI must match the server's port name and DefaultUriName exactly. If this
                // throws, the field stays null and every later wrapper call fails and returns
                // false.
                this.ipcCommData = Activator.GetObject( typeof( IpcCommData ), "ipc://"+portName+"/"+DefaultUriName ) as IpcCommData;
            }
            catch( Exception ex ){
                ConetLog.Print( LogLevels.Error, LogTypes.Console_LogFile, ex.Message );
            }
        }
        
        
        /// <summary>
        /// サーバとの接続状態
        /// </summary>
        public bool IsConnect{
            get{
                try{
                    // Writing Counter forces a round trip through the proxy. If the server is
                    // unreachable the call throws and false is returned; on the server side it
                    // always succeeds locally.
                    this.ipcCommData.Counter = 0;
                    return true;
                }catch(Exception ){
                    return false;
                }
            }
        }

        /// <summary>
        /// 現在選択中の機器情報
        /// </summary>
        /// <param name="device">設定する機器</param>
        public bool SetSelectedDevice( Device device ){
            try{
                // These are two separate remote calls. If the second one fails, the new device is
                // already stored even though false is returned.
                this.ipcCommData.SelectedDevice = device;
                this.ipcCommData.OnIpcDeviceSelectedChanged( device );
                
                return true;
            }catch(Exception ){
                return false;
            }	
        }
        
        
        /// <summary>
        /// 現在選択中の機器情報
        /// </summary>
        public bool GetSelectedDevice( out Device device ){
            try{
                // On failure the out parameter is set to null, so callers should check the return
                // value rather than the device.
                device = this.ipcCommData.SelectedDevice;
                return true;
            }catch(Exception ){
                device = null;
                return false;
            }
        }
        
        /// <summary>
        /// [Add Device]押下に対応したイベント
        /// </summary>
        /// <param name="device">追加する機器</param>
        public bool OnAddDeviceEvent( Device device ){
            try{
                this.ipcCommData.OnIpcDeviceAddEvent( device );
                return true;
            }catch(Exception ){
                return false;
            }
            
        }
    }
}
