/*
 * Holds one numbered zone set made of three area settings. The constructor turns its zero-based
 * argument into a one-based No and creates each area setting with its zero-based index.
 */
using System;
using System.Runtime.Serialization;

namespace BelriNor.Model
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class PXZoneSetSetting
    {
        /// <summary>
        /// 警告区域数
        /// </summary>
        public const int AreaSetNum = 3;
        /// <summary>
        /// エリアセット条件
        /// </summary>
        [DataMember]
        public PXAreaSetting[] AreaSettings { get; set; } = new PXAreaSetting[AreaSetNum];
        /// <summary>
        /// エリアセット番号
        /// </summary>
        [DataMember]
        public int No { get; private set; }

        #region 初期化
        public PXZoneSetSetting(int no)
        {
            // The first zone set, created with no = 0, gets No = 1.
            No = no + 1;
            InitValue();
        }
        /// <summary>
        /// 初期値を定義
        /// </summary>
        void InitValue()
        {
            for (int i = 0; i < AreaSetNum; i++)
            {
                // Each area setting receives the zero-based index 0, 1 or 2.
                AreaSettings[i] = new PXAreaSetting(i);
            }
        }
        #endregion
    }
}
