/*
 * Models PX logging data: each PXLoggingData sample holds a timestamp taken at creation, an array
 * of PXViewData readings, a disconnect flag, the logger state and three output flags that are the
 * OR of the readings' detection bits. PXViewData stores raw status, distance and angle and decodes
 * the status byte into zone set, error and three detection flags. GetGraphicDatas turns the
 * readings into PXPoint values for graphs, capping the distance and converting the raw angle.
 */
using AldaTia.Logs;
using SolveRex.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using BelriNor.Drivers.PX.Commnad;
using System.Linq;
using BelriNor.Utilities.Helpers;
using BelriNor.Properties;
using System.Windows.Controls;
using System.Windows;


namespace BelriNor.Model
{
    #region PX固有のモデル
    /// <summary>
    /// PX実データのモデルクラス
    /// </summary>
    [DataContract]
    public class PXLoggingData
    {
        /// <summary>
        /// 構造体からセットアップする場合のコンストラクタ
        /// </summary>
        /// <param name="state"></param>
        /// <param name="viewDatas"></param>
        public PXLoggingData(OperationState state, PXViewData[] viewDatas)
        {
            OperationState = state;
            AcquiredTime = DateTime.Now;
            ViewDatas = viewDatas;
            // Each output starts false and is set once any reading has that detection bit, so it
            // is the OR over all readings: detection flags {T,F,F} and {F,F,T} give Outputs
            // {T,F,T}. An empty array leaves all three false; viewDatas must not be null for this
            // loop.
            foreach (var view in viewDatas)
            {
                for (var ii = 0; ii < Outputs.Length; ++ii)
                {
                    if (!Outputs[ii] && view.IsDets[ii])
                    {
                        Outputs[ii] = true;
                    }
                }
            }
        }

        /// <summary>
        /// ディープコピー用のコンストラクタ
        /// </summary>
        /// <param name="other"></param>
        public PXLoggingData(PXLoggingData other)
        {
            // Copies state from another sample but stamps the current time instead of the other's
            // AcquiredTime. The readings go into a new array, and since PXViewData is a struct
            // each element is copied by value, so the copy shares no readings with the source.
            OperationState = other.OperationState;
            AcquiredTime = DateTime.Now;
            ViewDatas = new PXViewData[other.ViewDatas.Length];
            for (var ii = 0; ii < ViewDatas.Length; ++ii)
            {
                ViewDatas[ii] = other.ViewDatas[ii];
            }
            // Copies as many flags as this object's own Outputs array holds (three) into that
            // fresh array.
            Array.Copy(other.Outputs, Outputs, Outputs.Length);
            IsDisconnect = other.IsDisconnect;
            FlagUpdated = other.FlagUpdated;
        }

        /// <summary>
        /// デシリアライザから使われるコンストラクタ  
        /// メンバーはdeserialize時に上書きされる。
        /// </summary>
        public PXLoggingData()
        {
            // Only the time is set; ViewDatas stays null until assigned, a case GetGraphicDatas
            // answers with an empty collection.
            AcquiredTime = DateTime.Now;
        }

        /// <summary>
        /// 計測時間
        /// </summary>
        public DateTime AcquiredTime { get; private set; }

        /// <summary>
        /// PX計測データ
        /// </summary>
        [DataMember]
        public PXViewData[] ViewDatas { get; private set; }

        /// <summary>
        /// チャタリング防止のために追加された出力結果
        /// </summary>
        [DataMember]
        public bool[] Outputs { get;private set; } = new bool[3];

        /// <summary>
        /// 接続が途切れたかどうか
        /// </summary>
        [DataMember]
        public bool IsDisconnect { get; set; }

        /// <summary>
        /// データーロガー操作の現在の状態
        /// </summary>
        [DataMember]
        public OperationState OperationState { get; set; }

        /// <summary>
        /// データが更新されたかどうか true未更新 ,false更新
        /// </summary>
        [DataMember]
        public bool FlagUpdated { get; set; } = true;

        /// <summary>
        /// グラフ用アクセサ
        /// </summary>
        /// <param name="mountAngle"></param>
        /// <returns></returns>
        public ObservableCollection<PXPoint> GetGraphicDatas(double mountAngle)
        {
            var returnValue = new ObservableCollection<PXPoint>();
            if (ViewDatas == null)
            {
                ConetLog.Assert(false, LogTypes.ERROR, "ViewDatasが存在しません");
                return returnValue;
            }
            // Each reading becomes one point carrying its index in ViewDatas, its distance capped
            // at 6000 and its angle converted by PXMath; a distance of 7250 is plotted at 6000,
            // while 4500 and negative values pass through unchanged.
            foreach (var iviewData in ViewDatas.Select((v, i) => new { v, i }))
            {
                returnValue.Add(new PXPoint(0.0, 0.0, iviewData.i,
                    iviewData.v.Distance <= 6000 ? iviewData.v.Distance : 6000,
                    (double)PXMath.ConvertAngleToDecimal(iviewData.v.AngleRawData), mountAngle));
            }

            return returnValue;
        }
    }

    /// <summary>
    /// PX機器から受信したデータのレイアウト
    /// </summary>
    [DataContract(Name = "v")]
    public struct PXViewData
    {
        /// <summary>
        /// Stores the three raw fields as received; the decoded properties below are computed from
        /// StatusFlag on each read, and IsDets builds a new array every time.
        /// </summary>
        public PXViewData(byte statusFlag, short distance, short angleRawData)
        {
            // Status bits 4 to 7 give the zone set number, bit 3 the error flag and bits 0 to 2
            // DET1 to DET3. For example 0x2D gives zone set 2, error true and detections {true,
            // false, true}.
            StatusFlag = statusFlag;
            Distance = distance;
            AngleRawData = angleRawData;
        }

        /// <summary>
        /// 距離[単位：cm]
        /// </summary>
        [DataMember(Name = "d")]
        public short Distance { get; private set; }

        /// <summary>
        /// 角度  
        /// </summary>
        [DataMember(Name = "a")]
        public short AngleRawData { get; private set; }

        /// <summary>
        /// 各物体検知判定の状態取得
        /// </summary>
        [DataMember(Name = "s")]
        public byte StatusFlag { get; private set; }

        /// <summary>
        /// ゾーンセットの取得
        /// </summary>
        public byte ZoneSetNo => (byte)((StatusFlag & 0xF0) >> 4);

        /// <summary>
        /// エラーが発生しているかにアクセス。
        /// </summary>
        public bool IsError => ((StatusFlag >> 3) & 0x01) != 0;

        /// <summary>
        /// 物体検知判定用アクセサ
        /// [0]... DET1, [1]... DET2, [2]... DET3
        /// </summary>
        public bool[] IsDets => new[]
        {
            (StatusFlag & 0x01) != 0,
            ((StatusFlag >> 1) & 0x01) != 0,
            ((StatusFlag >> 2) & 0x01) != 0
        };
    }


    #endregion
}
