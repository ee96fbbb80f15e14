/*
 * Holds user zone data as parallel arrays, where index i of each array describes the same zone;
 * there are twelve zone slots and four name slots. There is no OnDeserializing hook, so after
 * deserialization the arrays are whatever the data holds, not these sizes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BelriNor.Drivers.PX.Commnad;

namespace BelriNor.Model
{
    /// <summary>
    /// PXユーザゾーンデータ
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class PXUserZoneSetting
    {
        public PXUserZoneSetting()
        {
            // Every array has 12 slots. The flags start false, the delays and sizes start 0, and
            // the modes start at the enum's default value.
            UserZoneDataIsEnable = new bool[12];
            UserZoneDataOnDelayTimes = new Int16[12];
            UserZoneDataOffDelayTimes = new Int16[12];
            UserZoneDataMinimumDetectionSize = new Int16[12];
            UserZoneDataAreaSettingMode = new AreaSettingModes[12];
            UserZoneDataPoints = new List<PXPoint>[12];
            UserZoneDataPointsArc = new List<PXPoint>[12];
            // Holds four entries, all null until they are assigned.
            UserZoneDataName = new String[4];
            for (int i = 0; i < 12; i++)
            {
                // Each slot gets its own empty list so that callers can add points without a null
                // check and without lists being shared between zones.
                UserZoneDataPoints[i] = new List<PXPoint>();
                UserZoneDataPointsArc[i] = new List<PXPoint>();
            }
        }

        /// <summary>
        /// ユーザゾーンON/OFF
        /// </summary>
        [DataMember]
        public bool[] UserZoneDataIsEnable { get; set; }

        /// <summary>
        /// オンディレイ
        /// </summary>
        [DataMember]
        public Int16[] UserZoneDataOnDelayTimes { get; set; }

        /// <summary>
        /// オフディレイ
        /// </summary>
        [DataMember]
        public Int16[] UserZoneDataOffDelayTimes { get; set; }

        /// <summary>
        /// 最小検知サイズ
        /// </summary>
        [DataMember]
        public Int16[] UserZoneDataMinimumDetectionSize { get; set; }

        /// <summary>
        /// 領域設定モード
        /// </summary>
        [DataMember]
        public AreaSettingModes[] UserZoneDataAreaSettingMode { get; set; }

        /// <summary>
        /// 頂点角度距離情報
        /// </summary>
        [DataMember]
        public List<PXPoint>[] UserZoneDataPoints { get; set; }

        /// <summary>
        /// 頂点角度距離情報
        /// </summary>
        [DataMember]
        public List<PXPoint>[] UserZoneDataPointsArc { get; set; }

        /// <summary>
        /// データ名
        /// </summary>
        [DataMember]
        public String[] UserZoneDataName { get; set; }
    }
}
