/*
 * Keeps one process-wide set of EZSocket wrapper objects and sends device reads, writes and SLMP
 * requests through the communication channel that matches the CPU series. The private constructor
 * creates each wrapper object and attaches each functional object to its channel: the W objects go
 * to eswCommW, the others to eswComm. EZSocketOpen remembers the one open CPU and reopens only
 * when a different product number is requested. Open, close, read and write all run under the same
 * lock object. Because C# locks are reentrant, the public helpers can call EZSocketOpen while
 * already holding that lock.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EZSocketWrapper;

namespace Solriro.Drivers.EZSocket{
public class EZSocketManager{
		private const  int 					READ_WRITE_WORD_MAX=480;
		private const  int 					RECEVE_BUFFER_SIZE=975;

		/// <summary>
		/// Created lazily on the first Instance access, so wrapper creation and attachment run only
		/// once.
		/// </summary>
		private static EZSocketManager 		instance = null;

		private EZSocketWrapper.ESWCommunication		eswComm= null;
		private EZSocketWrapper.ESWCommunicationW		eswCommW= null;
		private EZSocketWrapper.ESWCpuSystem			eswCpuSys= null;
		private EZSocketWrapper.ESWCpuSystemW			eswCpuSysW= null;
		private EZSocketWrapper.ESWSystem			eswSys= null;
		private EZSocketWrapper.ESWSystemW			eswSysW= null;
		private EZSocketWrapper.ESWDeviceBlock		eswDevBlk= null;
		private EZSocketWrapper.ESWDeviceBlockW		eswDevBlkW= null;
		private EZSocketWrapper.ESWDeviceRandomW		eswDevRndW= null;
		private EZSocketWrapper.ESWSpecialUnitW    eswSpuW            = null;

		private List<EZSocketWrapper.CPUINFO> 		foundCpuList = new List<EZSocketWrapper.CPUINFO>();

		/// <summary>
		/// The CPU that is currently open, or null when none is. EZSocketOpen compares its
		/// ProductNum to decide whether to reopen, and EZSocketClose clears it.
		/// </summary>
		private EZSocketWrapper.CPUINFO				nowOpenCpuInfo= null;
		/// <summary>
		/// Shared by every method here and exposed through LockObject, so other code can serialize
		/// its own wrapper calls with these.
		/// </summary>
		private Object								lockObject = new Object();

		public static EZSocketManager Instance{
			get{
				if (instance == null) instance = new EZSocketManager();
				return instance;
			}
		}
		internal EZSocketWrapper.ESWCommunication EswComm{
			get{	return this.eswComm;	}				
		}
		internal EZSocketWrapper.ESWCommunicationW EswCommW{
			get{	return this.eswCommW;	}				
		}
		internal EZSocketWrapper.ESWCpuSystem EswCpuSys{
			get{	return this.eswCpuSys;	}			
		}
		internal EZSocketWrapper.ESWCpuSystemW EswCpuSysW{
			get{	return this.eswCpuSysW;	}			
		}
		internal EZSocketWrapper.ESWDeviceRandomW EswDevRndW{
			get{	return this.eswDevRndW;	}				
		}
		internal EZSocketWrapper.ESWDeviceBlock EswDevBlk{
			get{	return this.eswDevBlk;	}
		}
		internal EZSocketWrapper.ESWDeviceBlockW EswDevBlkW{
			get{	return this.eswDevBlkW;	}
		}
        internal EZSocketWrapper.ESWSpecialUnitW EswSpUnW
        {
            get { return this.eswSpuW; }
        }
		internal EZSocketWrapper.ESWSystem EswSys{
			get{	return this.eswSys;	}
		}
		internal EZSocketWrapper.ESWSystemW EswSysW{
			get{	return this.eswSysW;	}
		}
		internal Object LockObject{
			get{	return this.lockObject;	}
		}
		private EZSocketManager(){
			// set
			EZSocketWrapper.ESWCommunication.CreateCommunication(					ref eswComm);
			EZSocketWrapper.ESWCommunicationW.CreateCommunicationW(					ref eswCommW);
			EZSocketWrapper.ESWCpuSystem.CreateCpuSystem(							ref eswCpuSys);
			EZSocketWrapper.ESWCpuSystemW.CreateCpuSystemW(							ref eswCpuSysW);
			EZSocketWrapper.ESWSystem.CreateSystem(						ref eswSys);
			EZSocketWrapper.ESWSystemW.CreateSystemW(						ref eswSysW);
			EZSocketWrapper.ESWDeviceRandomW.CreateDeviceRandomW(					ref eswDevRndW);
			EZSocketWrapper.ESWDeviceBlock.CreateDeviceBlock(						ref eswDevBlk);
			EZSocketWrapper.ESWDeviceBlockW.CreateDeviceBlockW(						ref eswDevBlkW);
			EZSocketWrapper.ESWSpecialUnitW.CreateSpecialUnitW(                     ref eswSpuW);
			AllAttach();
		}
		public void Init(){
		}
		/// <summary>
		/// A functional object is attached only when both it and its channel are non-null. If a
		/// creation call left a field null, that object stays unattached instead of throwing here.
		/// </summary>
		internal void AllAttach(){
			if( this.eswComm != null && this.eswCpuSys != null ) this.eswCpuSys.Attach(this.eswComm);
			if( this.eswCommW != null && this.eswCpuSysW != null ) this.eswCpuSysW.Attach(this.eswCommW);
			if( this.eswCommW != null && this.eswDevRndW != null ) this.eswDevRndW.Attach(this.eswCommW );
			if( this.eswComm != null && this.eswDevBlk != null ) this.eswDevBlk.Attach(this.eswComm );
			if( this.eswCommW != null && this.eswDevBlkW != null ) this.eswDevBlkW.Attach(this.eswCommW );
			if( this.eswCommW != null && this.eswSpuW != null ) this.eswSpuW.Attach(this.eswCommW);
		}
		/// <summary>
		/// Returns true at once if a CPU with the same ProductNum is already open. Otherwise it
		/// closes both channels and opens through eswCommW for iQ-R or eswComm for other series,
		/// treating a return of 0 as success. On failure nowOpenCpuInfo stays null, so after a
		/// failed switch no CPU is recorded as open.
		/// </summary>
		internal bool EZSocketOpen(EZSocketWrapper.CPUINFO cpuinfo){
			bool ret = false;
			lock(this.LockObject){
				//既に開いているとき
				if(this.nowOpenCpuInfo != null ){						
					//既に開いているものと同じ場合は何もしない
					if( this.nowOpenCpuInfo.ProductNum == cpuinfo.ProductNum ){
						return true;
					}else{//違う場合は閉じる
						this.EZSocketClose();	
					}
				}
				EZSocketWrapper.ECMOPEN ecmOpen = new EZSocketWrapper.ECMOPEN(cpuinfo);
				if (cpuinfo.SeriesType == EZSocketWrapper.SeriesType.IQR)
				{
					if (this.eswCommW.Open(ecmOpen) == 0) ret = true;
				}
				else
				{
					if (this.eswComm.Open(ecmOpen) == 0) ret = true;
				}

				//Open出来たら開いているもの記録しておく
				if( ret == true ){
					this.nowOpenCpuInfo = cpuinfo;					
				}
			}
			return ret;
		}
		internal void EZSocketClose(){
		    lock(this.LockObject){
		    	//EZWrapperを使ってるプラグインが一つしかないので状態の管理は今回省略する
				this.eswCommW.Close();
				this.eswComm.Close();
				this.nowOpenCpuInfo = null;
			}
		}
		//string strDevice				デバイス名（I10他）
		//ref ulong[] arrayValue		取得した値の配列
		//bool bitDevice				取得するのがビットデバイスかどうか(trueならビットデバイス､falseならワードデバイス)
		public int EZDeviceBlockReadDirect(bool isIQR,uint dwLength, string strDevice, ref ulong[] arrayValue,bool bitDevice){
			int ret = 0;
			lock(this.LockObject){
				if (isIQR)
				{
					ret = this.eswDevBlkW.ReadDirect(dwLength, strDevice, ref arrayValue, bitDevice);
				}
				else
				{
					ret = this.eswDevBlk.ReadDirect(dwLength, strDevice, ref arrayValue);
				}
			}
			return ret;
		}
		//string strDevice				デバイス名（I10他）
		//ref ulong[] arrayValue		設定する値の配列
		//bool bitDevice				設定するのがビットデバイスかどうか(trueならビットデバイス､falseならワードデバイス)
		public int EZDeviceBlockWriteDirect(bool isIQR,string strDevice, ref ulong[] arrayValue, bool bitDevice){
			int ret = 0;
			lock(this.LockObject){
				if (isIQR)
				{
					ret = this.eswDevBlkW.WriteDirect(strDevice, ref arrayValue, bitDevice);
				}
				else
				{
					ret = this.eswDevBlk.WriteDirect(strDevice, ref arrayValue);
				}
			}
			return ret;
		}
		//CPUINFO cpuinfo				ユニットのあるCPU（開いていなければ開く）
		//int xyTop						ユニットの先頭入出力番号
		//uint offset, uint size		バッファメモリのアドレスとワード数
		public int ReadBufferMemory(EZSocketWrapper.CPUINFO cpuinfo, int xyTop, uint offset, uint size, ref ulong[] arrayValue){
			lock(this.LockObject){
				if (!EZSocketOpen(cpuinfo)) return -1;
				// Buffer memory of the unit is the device "U<start I/O / 16, hex>\G<address>".
				return EZDeviceBlockReadDirect(IsIQR(cpuinfo), size, string.Format("U{0:X}\\G{1}", xyTop >> 4, offset), ref arrayValue, false);
			}
		}
		//SLMP：局（networkNo, stationNo, unitIO）の二重ポートメモリ読出し。失敗時はnull
		public ushort[] SLMP_DualPortMemoryRead(EZSocketWrapper.CPUINFO cpuinfo, uint address, ushort words, int networkNo, int stationNo, int unitIO, out ushort endCode){
			endCode = 0;
			ushort[] data = null;
			lock(this.LockObject){
				if (!EZSocketOpen(cpuinfo) || Comm(cpuinfo).SlmpDualPortMemoryRead(networkNo, stationNo, unitIO, address, words, ref data, ref endCode) != 0) return null;
			}
			return data;
		}
		//SLMP：局の二重ポートメモリ書込み
		public void SLMP_DualPortMemoryWrite(EZSocketWrapper.CPUINFO cpuinfo, uint address, ushort words, ushort[] data, int networkNo, int stationNo, int unitIO, out ushort endCode){
			endCode = 0;
			lock(this.LockObject){
				if (EZSocketOpen(cpuinfo)) Comm(cpuinfo).SlmpDualPortMemoryWrite(networkNo, stationNo, unitIO, address, words, data, ref endCode);
			}
		}
		//SLMP：局のポート（1～）に繋がるIO-Linkデバイスからの ISDU 読出し。失敗時はnull
		public byte[] SLMP_ISDURead(EZSocketWrapper.CPUINFO cpuinfo, ushort port, ushort index, byte subindex, int networkNo, int stationNo, int unitIO, out byte errorCode, out byte errorInfo){
			errorCode = 0;
			errorInfo = 0;
			byte[] data = null;
			lock(this.LockObject){
				if (!EZSocketOpen(cpuinfo) || Comm(cpuinfo).SlmpIsduRead(networkNo, stationNo, unitIO, port, index, subindex, ref data, ref errorCode, ref errorInfo) != 0) return null;
			}
			return data;
		}
		//SLMP：局のポート（1～）に繋がるIO-Linkデバイスへの ISDU 書込み
		public void SLMP_ISDUWrite(EZSocketWrapper.CPUINFO cpuinfo, ushort port, ushort index, byte subindex, byte[] value, int networkNo, int stationNo, int unitIO, out byte errorCode, out byte errorInfo){
			errorCode = 0;
			errorInfo = 0;
			lock(this.LockObject){
				if (EZSocketOpen(cpuinfo)) Comm(cpuinfo).SlmpIsduWrite(networkNo, stationNo, unitIO, port, index, subindex, value, ref errorCode, ref errorInfo);
			}
		}
		private static bool IsIQR(EZSocketWrapper.CPUINFO cpuinfo){
			return cpuinfo.SeriesType == EZSocketWrapper.SeriesType.IQR;
		}
		//EZSocketOpenと同じく、iQ-RはW、それ以外は旧オブジェクト
		private EZSocketWrapper.ESWCommunication Comm(EZSocketWrapper.CPUINFO cpuinfo){
			return IsIQR(cpuinfo) ? this.eswCommW : this.eswComm;
		}
	}
}
