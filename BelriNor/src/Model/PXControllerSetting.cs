/*
 * Holds one controller's settings with their defaults. The property initializers create both
 * arrays, and the constructor then fills ZoneSetting with 16 zone sets numbered 1 to 16 and
 * AgvSize with four starting lengths. DataContractSerializer does not run constructors or property
 * initializers, so deserialized objects get these values only from the stored data.
 */
using Solriro.Types;
using BelriNor.Drivers.PX.Commnad;
using System;
using System.Runtime.Serialization;

namespace BelriNor.Model
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class PXControllerSetting
    {
        /// <summary>
        /// Sets both the length of the ZoneSetting array and the number of zone sets that InitValue
        /// creates.
        /// </summary>
        public const int ZoneSetNum = 16;
        /// <summary>
        /// Length of AgvSize; InitValue fills all four of its slots.
        /// </summary>
        public const int AgvSizeNum = 4;
        public const int AgvSideLengthInitVal = 1470;
        public const int AgvFrontLengthInitVal = 500;
        public const int AgvFrontToLidarLengthInitVal = 30;
        public const int AgvSideToLidarLengthInitVal = 250;
        #region プロパティ
        /// <summary>
        ///  レーザ発光周波数
        /// </summary>
        [DataMember]
        public MotorCyclesTypes MotorCyclesType { get; set; } = MotorCyclesTypes.Hz_20;
        /// <summary>
        /// 出力モード（警告）
        /// </summary>
        [DataMember]
        public ConetEnums.OutputModes OutputMode { get; set; } = ConetEnums.OutputModes.NC;
        /// <summary>
        /// ヒステリシス
        /// </summary>
        [DataMember]
        public HysteresisTypes HysteresisType { get; set; } = HysteresisTypes.Percent3;
        /// <summary>
        /// ｵｰﾊﾞ移報切替
        /// </summary>
        [DataMember]
        public ZoneSetTypes ZoneSetType { get; set; }
        /// <summary>
        /// 出力モード（故障）
        /// </summary>
        [DataMember]
        public ConetEnums.OutputModes ErrorOutputMode { get; set; }
        /// <summary>
        /// エリアセット条件
        /// </summary>
        [DataMember]
        public PXZoneSetSetting[] ZoneSetting { get; set; } = new PXZoneSetSetting[ZoneSetNum];
        /// <summary>
        /// 本体取り付け角度
        /// </summary>
        [DataMember]
        public double MountAngle { get; set; }
        /// <summary>
        /// 天地判定
        /// </summary>
        [DataMember]
        public bool IsUpsideDown { get; set; }
        /// <summary>
        /// AGV寸法使用
        /// </summary>
        [DataMember]
        public bool IsAgvSizeEnabled { get; set; } = true;
        /// <summary>
        /// AGV寸法値
        /// </summary>
        [DataMember]
        public decimal[] AgvSize { get; set; } = new decimal[AgvSizeNum];
        #endregion

        #region 初期化
        public PXControllerSetting()
        {
            InitValue();
        }
        /// <summary>
        /// 初期値を定義
        /// </summary>
        void InitValue()
        {
            // Each zone set gets the zero-based loop index, and PXZoneSetSetting stores index + 1,
            // so the numbers run from 1 to 16.
            for (int i = 0; i < ZoneSetNum; i++)
            {
                ZoneSetting[i] = new PXZoneSetSetting(i);
            }
            AgvSize[0] = AgvSideLengthInitVal;            // 側面
            AgvSize[1] = AgvFrontLengthInitVal;           // 前面
            // Slot 3 holds the side-to-lidar value and slot 2 the front-to-lidar value, matching
            // the X and Y labels; the assignment order does not matter.
            AgvSize[3] = AgvSideToLidarLengthInitVal;     // X
            AgvSize[2] = AgvFrontToLidarLengthInitVal;    // Y
        }
        #endregion

    }
}
