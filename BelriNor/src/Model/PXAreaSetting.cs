/*
 * Holds one PX area's settings: an enable flag, on and off delays, a minimum detection size, an
 * area setting mode, and the point collections that define and draw the area. The constructor
 * stores No first and only then calls InitValue, because InitValue picks its default points by No.
 * Deserialization bypasses the constructor, so OnDeserializing runs InitValue to make every
 * collection non-null, including the graph collections that are not data members. DataPoints and
 * ArcPoints read from the data then replace the defaults when present.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using BelriNor.Drivers.PX.Commnad;

namespace BelriNor.Model
{
    /// <summary>
    /// PXエリア設定クラス
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class PXAreaSetting
    {
        /// <summary>
        /// エリア有効判定
        /// </summary>
        [DataMember]
        public bool IsEnable { get; set; } = true;
        /// <summary>
        ///  オンディレイ
        /// </summary>
        [DataMember]
        public Int16 OnDelayTime { get; set; } = 2;

        /// <summary>
        /// オフディレイ
        /// </summary>
        [DataMember]
        public Int16 OffDelayTime { get; set; } = 2;

        /// <summary>
        /// 最小検知サイズ
        /// </summary>
        [DataMember]
        public Int16 MinimumDetectionSize { get; set; } = 70;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="no"></param>
        public PXAreaSetting(int no)
        {
            // No must be set before InitValue, otherwise every area would get the No 0 defaults.
            No = no;
            // クラスの初期値設定用
            InitValue();
        }

        /// <summary>
        /// 配列インデックス
        /// </summary>
        [DataMember]
        public int No { get; private set; }

        /// <summary>
        /// 初期生成かどうか(領域設定切替時、角度距離を引き継ぐとUIの不具合がで起きるため)
        /// True:初期生成
        /// </summary>
        [DataMember]
        public bool IsInital { get; set; }

        /// <summary>
        /// 領域設定モード
        /// </summary>
        [DataMember]
        public AreaSettingModes AreaSettingMode { get; set; }

        /// <summary>
        /// 角度距離
        /// </summary>
        [DataMember]
        public ObservableCollection<PXPoint> DataPoints { get; set; }

        /// <summary>
        /// グラフ描写用データポイント
        /// </summary>
        public ObservableCollection<PXPoint> GraphDataPoints { get; set; }

        /// <summary>
        /// グラフ描写用頂点データポイント(楕円の中心点/短径ベクトル始点/短径ベクトル最終点)
        /// </summary>
        public ObservableCollection<PXPoint> GraphDataPointsForArcVertex { get; set; }

        /// <summary>
        /// 頂点角度距離情報
        /// </summary>
        [DataMember]
        public ObservableCollection<PXPoint> ArcPoints { get; set; }

        /// <summary>
        /// デシリアライズ時のコンストラクタ呼び出し対応
        /// </summary>
        /// <param name="context"></param>
        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            // Members have not been read yet at this point, so No is still 0 and the No 0 default
            // points are built. Serialized DataPoints and ArcPoints overwrite them afterwards.
            InitValue();
        }

        /// <summary>
        /// デフォルト値の初期化
        /// </summary>
        private void InitValue()
        {
            // New collections are created on every call, so any points from an earlier call are
            // dropped rather than appended to.
            DataPoints = new ObservableCollection<PXPoint>();
            GraphDataPoints = new ObservableCollection<PXPoint>();
            GraphDataPointsForArcVertex = new ObservableCollection<PXPoint>();
            ArcPoints = new ObservableCollection<PXPoint>();

            // Only No 0, 1 and 2 get default points; any other No leaves all four collections
            // empty.
            if (No == 0)
            {
                // The 135 and 225 entries carry about √2 times the value of the 90 and 270
                // entries: 1000 → 1415, 2000 → 2829, 2500 → 3536.
                DataPoints.Add(new PXPoint(0, 0, 0, 1000, 90, 0));
                DataPoints.Add(new PXPoint(0, 0, 1, 1415, 135, 0));
                DataPoints.Add(new PXPoint(0, 0, 2, 1415, 225, 0));
                DataPoints.Add(new PXPoint(0, 0, 3, 1000, 270, 0));

                ArcPoints.Add(new PXPoint(0, 0, 0, 1000, 135, 0));
                ArcPoints.Add(new PXPoint(0, 0, 1, 1000, 225, 0));
            }
            else if (No == 1)
            {
                DataPoints.Add(new PXPoint(0, 0, 0, 2000, 90, 0));
                DataPoints.Add(new PXPoint(0, 0, 1, 2829, 135, 0));
                DataPoints.Add(new PXPoint(0, 0, 2, 2829, 225, 0));
                DataPoints.Add(new PXPoint(0, 0, 3, 2000, 270, 0));

                ArcPoints.Add(new PXPoint(0, 0, 0, 2500, 135, 0));
                ArcPoints.Add(new PXPoint(0, 0, 1, 2500, 225, 0));
            }
            else if (No == 2)
            {
                DataPoints.Add(new PXPoint(0, 0, 0, 2500, 90, 0));
                DataPoints.Add(new PXPoint(0, 0, 1, 3536, 135, 0));
                DataPoints.Add(new PXPoint(0, 0, 2, 3536, 225, 0));
                DataPoints.Add(new PXPoint(0, 0, 3, 2500, 270, 0));

                ArcPoints.Add(new PXPoint(0, 0, 0, 4000, 135, 0));
                ArcPoints.Add(new PXPoint(0, 0, 1, 4000, 225, 0));
            }
        }
    }
}
