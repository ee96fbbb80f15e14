namespace AldaTia.Models.Managers
{
    #region List of usings
    using System;
    #endregion

    /// <summary>
    /// デバイスごとのカウンタ管理 (デバイスと共にディープコピーされる)
    /// </summary>
    [Serializable]
    public class CounterManager<T>
    {
    }
}
