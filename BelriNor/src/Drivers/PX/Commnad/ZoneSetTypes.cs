namespace BelriNor.Drivers.PX.Commnad
{
    /// <summary>
    /// ゾーンセットの種類
    /// </summary>
    public enum ZoneSetTypes : int
    {
        /// <summary>
        /// 入力情報に従う
        /// </summary>
        FollowInputInformation = 0,

        /// <summary>
        /// ゾーンセット1
        /// </summary>
        SelectedZoneSet1 = 1,

        /// <summary>
        /// ゾーンセット2
        /// </summary>
        SelectedZoneSet2 = 2,

        /// <summary>
        /// ゾーンセット3
        /// </summary>
        SelectedZoneSet3 = 3,

        /// <summary>
        /// ゾーンセット4
        /// </summary>
        SelectedZoneSet4 = 4,

        /// <summary>
        /// ゾーンセット5
        /// </summary>
        SelectedZoneSet5 = 5,

        /// <summary>
        /// ゾーンセット6
        /// </summary>
        SelectedZoneSet6 = 6,

        /// <summary>
        /// ゾーンセット7
        /// </summary>
        SelectedZoneSet7 = 7,

        /// <summary>
        /// ゾーンセット8
        /// </summary>
        SelectedZoneSet8 = 8,

        /// <summary>
        /// ゾーンセット9
        /// </summary>
        SelectedZoneSet9 = 9,

        /// <summary>
        /// ゾーンセット10
        /// </summary>
        SelectedZoneSet10 = 10,

        /// <summary>
        /// ゾーンセット11
        /// </summary>
        SelectedZoneSet11 = 11,

        /// <summary>
        /// ゾーンセット12
        /// </summary>
        SelectedZoneSet12 = 12,

        /// <summary>
        /// ゾーンセット13
        /// </summary>
        SelectedZoneSet13 = 13,

        /// <summary>
        /// ゾーンセット14
        /// </summary>
        SelectedZoneSet14 = 14,

        /// <summary>
        /// ゾーンセット15
        /// </summary>
        SelectedZoneSet15 = 15,

        /// <summary>
        /// ゾーンセット16
        /// </summary>
        SelectedZoneSet16 = 16
    }
}
