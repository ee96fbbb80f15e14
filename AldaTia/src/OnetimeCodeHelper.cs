// Stand-in: the one-time password-reset codes are issued by the maker's support, whose code scheme is
// not part of this repository. The request code is real; ValidInitCode refuses every code, so the
// write-lock password reset stays closed.
namespace AldaTia.Utilities.Helpers
{
    #region List of usings
    using System;
    using System.Linq;
    #endregion

    /// <summary>
    /// ワンタイムコード (パスワード初期化用)
    /// </summary>
    public class OnetimeCodeHelper
    {
        private readonly Random random = new Random();

        /// <summary>
        /// 指定桁数の要求コード (数字) を作る
        /// </summary>
        public string GetRequestCode(int length)
        {
            return string.Concat(Enumerable.Range(0, length).Select(x => this.random.Next(10)));
        }

        /// <summary>
        /// 初期化コードの検証。発行元の方式を持たないため、常に不一致
        /// </summary>
        public bool ValidInitCode(int requestCodeLength, int validDays, int productId, string initCode)
        {
            return false;
        }
    }
}
