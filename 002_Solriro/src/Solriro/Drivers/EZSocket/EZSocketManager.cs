using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EZSocketWrapper;
using Utility;

namespace Solriro.Drivers.EZSocket{
public class EZSocketManager{
		private const  int 					READ_WRITE_WORD_MAX=480;
		private const  int 					RECEVE_BUFFER_SIZE=975;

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

		private EZSocketWrapper.CPUINFO				nowOpenCpuInfo= null;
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
			// Attach runs after every Create call so each object it links already exists.
			AllAttach();
		}
		public void Init(){
		}
		/// <summary>
		/// Each device object attaches to its own series' communication object: plain ones to
		/// eswComm and W ones to eswCommW. Null objects are skipped.
		/// </summary>
		internal void AllAttach(){
			if( this.eswComm != null && this.eswCpuSys != null ) this.eswCpuSys.Attach(this.eswComm);
			if( this.eswComm != null && this.eswCpuSysW != null ) this.eswCpuSysW.Attach(this.eswCommW);
			if( this.eswComm != null && this.eswDevRndW != null ) this.eswDevRndW.Attach(this.eswCommW );
			if( this.eswComm != null && this.eswDevBlk != null ) this.eswDevBlk.Attach(this.eswComm );
			if( this.eswComm != null && this.eswDevBlkW != null ) this.eswDevBlkW.Attach(this.eswCommW );
			if( this.eswComm != null && this.eswSpuW != null ) this.eswSpuW.Attach(this.eswCommW);
		}
		internal bool EZSocketOpen(EZSocketWrapper.CPUINFO cpuinfo){
			bool ret = false;
			lock(this.LockObject){
				//既に開いているとき
				if(this.nowOpenCpuInfo != null ){						
					//既に開いているものと同じ場合は何もしない
					if( this.nowOpenCpuInfo.ProductNum == cpuinfo.ProductNum ){
						return true;
					}else{//違う場合は閉じる
						// A C# lock is reentrant, so taking LockObject again inside Close does not
						// block. Only one controller stays open at a time.
						this.EZSocketClose();	
					}
				}
				EZSocketWrapper.ECMOPEN ecmOpen = new EZSocketWrapper.ECMOPEN(cpuinfo);
				// iQ-R series CPUs open through the W communication object and all other series
				// through the older one.
				if (cpuinfo.SeriesType == EZSocketWrapper.SeriesType.SeriesTypeIQR)
				{
					if (this.eswCommW.Open(ecmOpen) == 0) ret = true;
				}
				else
				{
					if (this.eswComm.Open(ecmOpen) == 0) ret = true;
				}

				//Open出来たら開いているもの記録しておく
				if( ret == true ){
					// The unit is recorded only after Open returns 0, so a failed open leaves
					// nothing recorded and the next call tries again.
					this.nowOpenCpuInfo = cpuinfo;					
				}
			}
			return ret;
		}
		internal void EZSocketClose(){
		    lock(this.LockObject){
		    	//EZWrapperを使ってるプラグインが一つしかないので状態の管理は今回省略する
				this.eswCommW.Close();
				// Both are closed whichever one was opened, and the record is cleared so the next
				// open always reopens.
				this.eswComm.Close();
				this.nowOpenCpuInfo = null;
			}
		}
		//string strDevice				デバイス名（I10他）
		//ref ulong[] arrayValue		取得した値の配列
		//bool bitDevice				取得するのがビットデバイスかどうか(trueならビットデバイス､falseならワードデバイス)
		internal int EZDeviceBlockReadDirect(bool isIQR,uint dwLength, string strDevice, ref ulong[] arrayValue,bool bitDevice){
			// The wrapper's return code is passed through unchanged.
			int ret = 0;
			lock(this.LockObject){
				if (isIQR)
				{
					// bitDevice reaches only the W block read; the older block read takes no such
					// flag.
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
		internal int EZDeviceBlockWriteDirect(bool isIQR,string strDevice, ref ulong[] arrayValue, bool bitDevice){
			int ret = 0;
			lock(this.LockObject){
				if (isIQR)
				{
					// bitDevice reaches only the W block write; the older write takes no such
					// flag.
					ret = this.eswDevBlkW.WriteDirect(strDevice, ref arrayValue, bitDevice);
				}
				else
				{
					ret = this.eswDevBlk.WriteDirect(strDevice, ref arrayValue);
				}
			}
			return ret;
		}
	}
}
